using System;
using System.Collections.Generic;
using core.sensors;
using core.vecmath;

namespace core.eventdetection
{
    public partial class ETEventDetection
    {
        /// <summary>
        /// Velocity-threshold classification of the samples [first, last) of one eye; entry k belongs to sample first + k
        /// and is true for a fixation sample. The gaze direction of a sample runs from the eye position to its point of
        /// regard on the stimulus plane (both in mm). A sample is a fixation sample if the gaze turned slower than
        /// VELOCITY_THRESHOLD since the previous valid sample and stays within MAX_GAZE_DEVIATION_DEGREES of the mean
        /// direction of the fixation. Invalid samples are no fixation samples, except in a loss of tracking shorter than
        /// MIN_BLINK_DURATION_MS inside a fixation; a longer loss is a blink and ends the fixation.
        /// Returns null if the stimulus plane gives no transformation.
        /// </summary>
        private static List<bool> classifyFixationSamples(DataEL log, int first, int last, bool leftEye, StimulusPlane stim, double sampleRate, EventParameters parameter)
        {
            Matrix2d3dH toWorld = StimulusFactory.createTransformationScreenToWorld(stim);
            if (toWorld.Equals(default(Matrix2d3dH)))
                return null;

            var flags = new List<bool>(new bool[last - first]);
            var maxGapSamples = parameter.MIN_BLINK_DURATION_MS * 0.001 * sampleRate;
            var previous = -1;
            var previousDirection = default(Vector3d);
            var inFixation = false;
            var fixationDirection = default(Vector3d);
            for (var k = 0; k < last - first; ++k)
            {
                eyelogic.GazeSample sample = log.samples[first + k];
                eyelogic.Point2d por = leftEye ? sample.porLeft : sample.porRight;
                eyelogic.Point3d eye = leftEye ? sample.eyePositionLeft : sample.eyePositionRight;
                if (por.x == double.MinValue || eye.x == double.MinValue)
                    continue;

                var direction = new Vector3d(
                    toWorld.m00 * por.x + toWorld.m01 * por.y + toWorld.m02 - eye.x,
                    toWorld.m10 * por.x + toWorld.m11 * por.y + toWorld.m12 - eye.y,
                    toWorld.m20 * por.x + toWorld.m21 * por.y + toWorld.m22 - eye.z);

                var isFixation = false;
                if (previous >= 0 && (k - previous == 1 || k - previous - 1 < maxGapSamples))
                {
                    var velocity = MathHelper.computeAngle(previousDirection, direction) * 180.0 / Math.PI * sampleRate / (k - previous);
                    isFixation = velocity < parameter.VELOCITY_THRESHOLD;
                }

                if (isFixation && inFixation && MathHelper.computeAngle(fixationDirection, direction) * 180.0 / Math.PI > parameter.MAX_GAZE_DEVIATION_DEGREES)
                    isFixation = false;

                if (isFixation)
                {
                    if (inFixation)
                    {
                        for (var j = previous + 1; j < k; ++j)
                            flags[j] = true;
                    }
                    else
                    {
                        fixationDirection = default(Vector3d);
                    }

                    var unit = direction.mult(1.0 / direction.norm());
                    fixationDirection = new Vector3d(fixationDirection.x + unit.x, fixationDirection.y + unit.y, fixationDirection.z + unit.z);
                    flags[k] = true;
                }

                inFixation = isFixation;
                previous = k;
                previousDirection = direction;
            }

            return flags;
        }
    }
}
