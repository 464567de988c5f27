/*
 * Smooths a list of 2D points with a second-order recursive filter run forward and then backward,
 * so the phase shifts of the two passes cancel. Each end is extended by six point-reflected
 * samples. The filter state is seeded from a steady-state value scaled by the first padded sample.
 * Pads, data and state then flow through FilterPadded as one continuous sweep per pass.
 */
using System;
using System.Collections.Generic;
using core.vecmath;

internal class TrajectoryExtrapolator
{
    public static List<Vector2d> ExtrapolateTrajectory(double b0, double b1, double b2, double a1, double a2, List<Vector2d> points)
    {
        int padLength = 6;
        // Index 6 is read to build the leading pad, so at least seven points are needed; shorter
        // input yields null.
        if (points.Count <= padLength)
        {
            return null;
        }

        List<Vector2d> leadingPad = new List<Vector2d>(padLength);
        List<Vector2d> trailingPad = new List<Vector2d>(padLength);

        // mirror the first samples around the first point
        int mirrorIndex = padLength;
        for (int j = 0; j < padLength; j++)
        {
            // This reflects each point through p0: pad[j] = 2*p0 - p[6-j], so with x = 0..6 the
            // pad is -6..-1, in time order ending just before p0.
            leadingPad.Add(new Vector2d(2d * points[0].x - points[mirrorIndex].x, 2d * points[0].y - points[mirrorIndex].y));
            mirrorIndex--;
        }

        // mirror the last samples around the last point
        int last = points.Count - 1;
        int tailIndex = points.Count - 2;
        for (int j = 0; j < padLength; j++)
        {
            // With x = i and last = 10 the pad is 11..16, running onward in time from the last
            // point.
            trailingPad.Add(new Vector2d(2d * points[last].x - points[tailIndex].x, 2d * points[last].y - points[tailIndex].y));
            tailIndex--;
        }

        Tuple<Vector2d, Vector2d> initialState = ComputeInitialState(b0, b1, b2, a1, a2);

        // forward pass
        Tuple<Vector2d, Vector2d> state = ScaleState(initialState, leadingPad[0]);
        // Scaling by the first input makes the filter start as if that value had always been
        // present, which avoids a start-up transient.
        List<Vector2d> forward = FilterPadded(b0, b1, b2, a1, a2, points, ref leadingPad, ref trailingPad, ref state);

        // the reversed sequence starts with the reversed trailing pad and ends with the reversed leading pad
        int swapIndex = padLength - 1;
        // FilterPadded replaced both pads with their filtered values. This loop reverses them and
        // swaps their roles at once, since each pair (k, 5-k) is visited once.
        for (int k = 0; k < padLength; k++)
        {
            Vector2d tmp = leadingPad[k];
            leadingPad[k] = trailingPad[swapIndex];
            trailingPad[swapIndex] = tmp;
            swapIndex--;
        }

        List<Vector2d> reversed = new List<Vector2d>(points.Count);
        int readIndex = points.Count - 1;
        for (int k = 0; k < points.Count; k++)
        {
            reversed.Add(forward[readIndex]);
            readIndex--;
        }

        // backward pass
        state = ScaleState(initialState, leadingPad[0]);
        // Only the filtered data is kept; the pads just absorb edge transients.
        List<Vector2d> result = FilterPadded(b0, b1, b2, a1, a2, reversed, ref leadingPad, ref trailingPad, ref state);

        for (int k = 0; k < result.Count / 2; k++)
        {
            Vector2d tmp = result[k];
            result[k] = result[result.Count - k - 1];
            result[result.Count - k - 1] = tmp;
        }

        return result;
    }

    private static Tuple<Vector2d, Vector2d> ScaleState(Tuple<Vector2d, Vector2d> state, Vector2d start)
    {
        return new Tuple<Vector2d, Vector2d>(
            new Vector2d(state.Item1.x * start.x, state.Item1.y * start.y),
            new Vector2d(state.Item2.x * start.x, state.Item2.y * start.y));
    }

  private static Tuple<Vector2d, Vector2d> ComputeInitialState(double b0, double b1, double b2, double a1, double a2)
  {
    Vector2d rhs;
    double diag = 1.0 + a1;
    Matrix2d system = new Matrix2d(diag, -1d, a2, 1.0000);
    double det = system.xx * system.yy - system.xy * system.yx;
    rhs = new Vector2d(b1 - b0 * a1, b2 - b0 * a2);
    // Cramer's rule gives the state that a constant unit input settles to, and the same value is
    // used for both axes.
    double first = (system.yy * rhs.x - system.xy * rhs.y) / det;
    double second = (-system.yx * rhs.x + system.xx * rhs.y) / det;

    return new Tuple<Vector2d, Vector2d>(new Vector2d(first, first), new Vector2d(second, second));
  }

  private static List<Vector2d> Filter(double b0, double b1, double b2, double a1, double a2, List<Vector2d> input, ref Tuple<Vector2d, Vector2d> state)
  {
    List<Vector2d> output = new List<Vector2d>(input.Count);
    Tuple<Vector2d, Vector2d> current = state;

    for (int k = 0; k < input.Count; k++)
    {
      // This is one transposed direct form II step per axis: y = s1 + b0*x, then s1 = s2 + b1*x -
      // a1*y and s2 = b2*x - a2*y.
      Vector2d next = current.Item2.add(input[k].mult(b1));
      output.Add(current.Item1.add(input[k].mult(b0)));
      current = new Tuple<Vector2d, Vector2d>(next.sub(output[k].mult(a1)), input[k].mult(b2).sub(output[k].mult(a2)));
    }

    // The state is written back so the next segment continues the same recursion.
    state = current;
    return output;
  }

  private static List<Vector2d> FilterPadded(double b0, double b1, double b2, double a1, double a2, List<Vector2d> data, ref List<Vector2d> leadingPad, ref List<Vector2d> trailingPad, ref Tuple<Vector2d, Vector2d> state)
  {
    leadingPad = Filter(b0, b1, b2, a1, a2, leadingPad, ref state);
    List<Vector2d> filtered = Filter(b0, b1, b2, a1, a2, data, ref state);
    trailingPad = Filter(b0, b1, b2, a1, a2, trailingPad, ref state);
    return filtered;
  }
}
