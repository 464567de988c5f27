/*
 * Builds the geometry of a curve through the given points: one cubic Bezier segment per pair of
 * neighbouring points, with two control points per segment. The smoothing factor pulls each
 * control point towards its own end point (1 keeps it, 0 gives straight lines).
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace core.util
{
    public static class BezierCurveUtil
    {
        public static Geometry ComputePathGeometry(List<Point> points, List<Point> controlPoints, double smoothing)
        {
            Assert.assert(2 <= points.Count);
            Assert.assert(controlPoints.Count == 2 * (points.Count - 1));

            PathFigure figure = new PathFigure() { StartPoint = points[0], IsClosed = false, IsFilled = false };
            for (int i = 0; i + 1 < points.Count; i++)
            {
                Point start = points[i];
                Point end = points[i + 1];
                Point c1 = start + (controlPoints[2 * i] - start) * smoothing;
                Point c2 = end + (controlPoints[2 * i + 1] - end) * smoothing;
                figure.Segments.Add(new BezierSegment(c1, c2, end, true));
            }

            PathGeometry geometry = new PathGeometry();
            geometry.Figures.Add(figure);
            return geometry;
        }
    }
}
