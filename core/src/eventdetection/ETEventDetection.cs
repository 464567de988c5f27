/*
 * Finds fixations in a recording's eye tracking samples and returns them as fixation events with a
 * screen position and start and end times. detect runs getFixations over the whole recording with
 * both eyes, then turns each sample segment into a Fixation. getFixations asks
 * classifyFixationSamples for a per-sample fixation flag list for each eye, and ANDs the two
 * lists. It groups runs of flagged samples into segments, narrows each segment to the samples
 * whose eye positions stay near its centre, averages the point of regard, and drops segments that
 * have no data or are too short. isSampleValid tests for the double.MinValue marker that both this
 * and the classification use for missing eye data.
 */
using System;
using System.Runtime.CompilerServices;
using core.sensors;
using core.vecmath;
using eyelogic;
using Point2d = core.vecmath.Point2d;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using core.project;
using core.util;

namespace core.eventdetection
{
    public class ETEventDetection
    {
        /// <summary>
        /// Entry point. Returns an empty result for a recording without samples, and null when the
        /// stimulus plane yields no screen-to-world transformation.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ETPreprocessedData detect(Recording recording, EventParameters parameter)
        {
            Assert.assert(parameter != null, Cryptography.tbi(-862688387, 0x5098D877, 0x9508DD4A));
            DataEL eyeSampleLog = recording.eyeTrackingData;
            if (eyeSampleLog.samples.Count == 0)
                return new ETPreprocessedData(new List<Fixation>());
            // Covers the whole recording with both eyes. Because the range scan stops at samples
            // before the end time, the final sample itself falls outside the classified range.
            List<Tuple<int, int, Vector2d>> fixationSegmentList = getFixations(eyeSampleLog, DetectionMode.Tertiary, eyeSampleLog.samples[0].timestampMicroSec, eyeSampleLog.samples[eyeSampleLog.samples.Count - 1].timestampMicroSec, eyeSampleLog.stimulusPlane, eyeSampleLog.frameRate, parameter);
            if (fixationSegmentList == null)
                return null;
            // The converter is built from the stimulus plane resolution, and each fixation's mean
            // point of regard is passed through conv.toS to get its position.
            PxConverter conv = new PxConverter(new Rect2d(0, 0, recording.eyeTrackingData.stimulusPlane.resolutionX, recording.eyeTrackingData.stimulusPlane.resolutionY));
            List<Fixation> EyeEvents = new List<Fixation>();
            foreach ((int firstSamplePos, int lastSamplePos, Vector2d v) in fixationSegmentList)
            {
                var firstSample = eyeSampleLog.samples[firstSamplePos];
                // The segment end index is exclusive, so tEnd is the timestamp of the first sample
                // after the fixation's last sample.
                var lastSample = eyeSampleLog.samples[lastSamplePos];
                var tStart = new TimePointUS(firstSample.timestampMicroSec);
                var tEnd = new TimePointUS(lastSample.timestampMicroSec);
                EyeEvents.Add(new Fixation{
                    pos = conv.toS((Point2d)v),
                    tStartUS = tStart,
                    tEndUS = tEnd
                });
            }
            // The second argument is the timestamp of the recording's final sample.
            return new ETPreprocessedData(EyeEvents, new TimePointUS(eyeSampleLog.samples[eyeSampleLog.samples.Count - 1].timestampMicroSec));
        }

        /// <summary>
        /// Tuning values for detection. The constructor sets the defaults, and callers can change
        /// single fields afterwards.
        /// </summary>
        public class EventParameters
        {
            public double VELOCITY_THRESHOLD; // deg/s
            public double MAX_GAZE_DEVIATION_DEGREES; // deg
            public double MIN_BLINK_DURATION_MS; // ms
            public bool RESTRICT_BASE_POINT_MOVEMENT;
            public double MAX_BASE_POINT_MOVEMENT_MM; // mm
            public double MAX_BASE_POINT_MOVEMENT_SLOPE; // mm/mm
            public double MIN_DURATION_MS; // ms

            public EventParameters()
            {
                VELOCITY_THRESHOLD = 150;
                MAX_GAZE_DEVIATION_DEGREES = 1.5;
                MIN_BLINK_DURATION_MS = 400;
                RESTRICT_BASE_POINT_MOVEMENT = true;
                // With a slope of 0, the allowed eye movement around a fixation's base point is a
                // fixed 32 mm, whatever the eye's distance from the origin.
                MAX_BASE_POINT_MOVEMENT_MM = 32;
                MAX_BASE_POINT_MOVEMENT_SLOPE = 0;
                MIN_DURATION_MS = 83;
            }
        }

        /// <summary>
        /// Chooses the eyes to evaluate: Primary uses the left eye, Secondary the right eye and
        /// Tertiary both eyes.
        /// </summary>
        private enum DetectionMode
        {
            Primary = 0,
            Secondary = 1,
            Tertiary = 2
        }
        
        private class DetectionContext
        {
            public int Index;
            public Point2d BasePoint;
            public Vector2d Offset;
            public double MinDistance;
            public double MaxDistance;
            public bool IsFirstSample;
            public bool IsLastSample;
            public bool IsLeftEyeValid;
            public bool IsRightEyeValid;
            public bool WasInFixation;
            public bool IsComplete;
        }
        
        /// <summary>
        /// Returns segments as (first sample index, exclusive end index, mean point of regard),
        /// with indices into the whole sample list. Returns null if classification fails for any
        /// eye it needs.
        /// </summary>
        private static List<Tuple<int, int, Vector2d>> getFixations(
            DataEL eyeTrackingLog,
            DetectionMode mode,
            long start,
            long end,
            StimulusPlane stim,
            double sampleRate,
            EventParameters parameter)
        {
            if (eyeTrackingLog.samples.Count == 0)
            {
                return new List<Tuple<int, int, Vector2d>>();
            }

            var useLeft = mode == DetectionMode.Primary || mode == DetectionMode.Tertiary;
            var useRight = mode == DetectionMode.Secondary || mode == DetectionMode.Tertiary;

            var sampleCount = eyeTrackingLog.samples.Count;
            var first = 0;
            // Skips samples before start, so first is the first sample at or after start.
            while ((first < sampleCount) && (eyeTrackingLog.samples[first].timestampMicroSec < start))
            {
                first = first + 1;
            }

            var last = first;
            // last is the first sample at or after end, so the range worked on is [first, last)
            // and length counts its samples.
            while ((last < sampleCount) && (eyeTrackingLog.samples[last].timestampMicroSec < end))
            {
                last = last + 1;
            }

            var length = last - first;
            List<bool> fixationSamples = null;
            if (mode == DetectionMode.Primary)
            {
                fixationSamples = classifyFixationSamples(eyeTrackingLog, first, last, true, stim, sampleRate, parameter);
            }
            else if (mode == DetectionMode.Secondary)
            {
                fixationSamples = classifyFixationSamples(eyeTrackingLog, first, last, false, stim, sampleRate, parameter);
            }
            else if (mode == DetectionMode.Tertiary)
            {
                // Tertiary mode counts a sample as a fixation sample only if both eyes classify it
                // as one.
                fixationSamples = classifyFixationSamples(eyeTrackingLog, first, last, true, stim, sampleRate, parameter);
                var rightSamples = classifyFixationSamples(eyeTrackingLog, first, last, false, stim, sampleRate, parameter);
                if (fixationSamples == null || rightSamples == null)
                {
                    fixationSamples = null;
                }
                else
                {
                    for (var k = 0; k < length; ++k)
                    {
                        // Both lists hold one entry per sample of [first, last), so they align
                        // index by index.
                        fixationSamples[k] = fixationSamples[k] & rightSamples[k];
                    }
                }
            }

            if (fixationSamples == null)
            {
                return null;
            }

            var fixations = new List<Tuple<int, int, Vector2d>>();
            var inFixation = false;
            var fixationStart = -1;
            // Turns runs of true flags into segments with an exclusive end. Example with first =
            // 100 and flags F T T F T: the segments are (101, 103) and (104, 105), and the second
            // run is closed after the loop.
            for (var k = 0; k < length; ++k)
            {
                if (!inFixation)
                {
                    if (fixationSamples[k])
                    {
                        fixationStart = k;
                        inFixation = true;
                    }
                }
                else if (!fixationSamples[k])
                {
                    inFixation = false;
                    fixations.Add(new Tuple<int, int, Vector2d>(first + fixationStart, first + k, default(Vector2d)));
                }
            }

            if (inFixation)
            {
                fixations.Add(new Tuple<int, int, Vector2d>(first + fixationStart, first + length, default(Vector2d)));
            }

            // Parallel flag list. Segments are only marked here, so indices stay aligned through
            // every pass until the compaction at the end.
            var removed = fixations.Select(entry => false).ToList();
            var removedCount = 0;
            for (var index = 0; index < fixations.Count; ++index)
            {
                {
                    var segmentBegin = fixations[index].Item1;
                    var segmentEnd = fixations[index].Item2;
                    var newBegin = segmentBegin;
                    var newEnd = segmentEnd;
                    if (parameter.RESTRICT_BASE_POINT_MOVEMENT)
                    {
                    // Looks for a sample with valid eye position near the middle of the segment,
                    // first forward and then backward. Example: begin 10 and end 20 start the
                    // search at 15. The backward search never accepts segmentBegin itself, so a
                    // segment whose only valid sample is its first one is removed.
                    var center = (segmentEnd + segmentBegin) / 2;
                    while ((center < segmentEnd) && !isSampleValid(eyeTrackingLog.samples[center], useLeft, useRight))
                    {
                        center = center + 1;
                    }

                    if (center >= segmentEnd)
                    {
                        center = (segmentEnd + segmentBegin) / 2;
                        while ((center > segmentBegin) && !isSampleValid(eyeTrackingLog.samples[center], useLeft, useRight))
                        {
                            center = center - 1;
                        }

                        if (center <= segmentBegin)
                        {
                            removed[index] = true;
                            removedCount++;
                            continue;
                        }
                    }

                    var leftBase = default(Vector3d);
                    var leftRadius = 0.0;
                    var rightBase = default(Vector3d);
                    var rightRadius = 0.0;
                    if (useLeft)
                    {
                        leftBase = new Vector3d(eyeTrackingLog.samples[center].eyePositionLeft.x, eyeTrackingLog.samples[center].eyePositionLeft.y, eyeTrackingLog.samples[center].eyePositionLeft.z);
                        // Allowed distance from the base eye position: the fixed radius plus the
                        // slope times the base point's distance from the origin.
                        leftRadius = parameter.MAX_BASE_POINT_MOVEMENT_MM + parameter.MAX_BASE_POINT_MOVEMENT_SLOPE * leftBase.norm();
                    }

                    if (useRight)
                    {
                        rightBase = new Vector3d(eyeTrackingLog.samples[center].eyePositionRight.x, eyeTrackingLog.samples[center].eyePositionRight.y, eyeTrackingLog.samples[center].eyePositionRight.z);
                        rightRadius = parameter.MAX_BASE_POINT_MOVEMENT_MM + parameter.MAX_BASE_POINT_MOVEMENT_SLOPE * rightBase.norm();
                    }

                    fixations[index] = new Tuple<int, int, Vector2d>(fixations[index].Item1, fixations[index].Item2, default(Vector2d));

                    // Widens the segment backward from the centre while the preceding sample's
                    // valid eye positions stay within the radius. Samples with missing eye data do
                    // not stop the widening.
                    newBegin = center;
                    while (newBegin > segmentBegin)
                    {
                        var previous = eyeTrackingLog.samples[newBegin - 1];
                        if (useLeft && isSampleValid(previous, true, false))
                        {
                            var position = new Vector3d(previous.eyePositionLeft.x, previous.eyePositionLeft.y, previous.eyePositionLeft.z);
                            if (!(position.dist(leftBase) <= leftRadius))
                                break;
                        }

                        if (useRight && isSampleValid(previous, false, true))
                        {
                            var position = new Vector3d(previous.eyePositionRight.x, previous.eyePositionRight.y, previous.eyePositionRight.z);
                            if (position.dist(rightBase) > rightRadius)
                                break;
                        }

                        newBegin = newBegin - 1;
                    }

                    // Widens forward from the centre, which is included, and stops at the first
                    // sample whose valid eye position leaves the radius. newEnd stays exclusive.
                    newEnd = center;
                    while (newEnd < segmentEnd)
                    {
                        var current = eyeTrackingLog.samples[newEnd];
                        if (useLeft && isSampleValid(current, true, false))
                        {
                            var position = new Vector3d(current.eyePositionLeft.x, current.eyePositionLeft.y, current.eyePositionLeft.z);
                            if (!(position.dist(leftBase) <= leftRadius))
                                break;
                        }

                        if (useRight && isSampleValid(current, false, true))
                        {
                            var position = new Vector3d(current.eyePositionRight.x, current.eyePositionRight.y, current.eyePositionRight.z);
                            if (!(position.dist(rightBase) <= rightRadius))
                                break;
                        }

                        newEnd = newEnd + 1;
                    }
                    }

                    // Without base point restriction, newBegin and newEnd are still the run's own
                    // bounds. With both eyes, a sample counts only if both points of regard are
                    // present, and the midpoint of the two is used.
                    var sum = default(Vector2d);
                    var n = 0;
                    if (useLeft)
                    {
                        if (useRight)
                        {
                            for (var k = newBegin; k < newEnd; ++k)
                            {
                                var sample = eyeTrackingLog.samples[k];
                                if (sample.porLeft.x == double.MinValue)
                                    continue;
                                if (sample.porRight.x != double.MinValue)
                                {
                                    sum = sum.@add(new Vector2d((sample.porLeft.x + sample.porRight.x) * 0.5, (sample.porLeft.y + sample.porRight.y) * 0.5));
                                    n++;
                                }
                            }
                        }
                        else
                        {
                            for (var k = newBegin; k < newEnd; ++k)
                            {
                                var sample = eyeTrackingLog.samples[k];
                                if (sample.porLeft.x != double.MinValue)
                                {
                                    sum = sum.@add(new Vector2d(sample.porLeft.x, sample.porLeft.y));
                                    n++;
                                }
                            }
                        }
                    }
                    else
                    {
                        for (var k = newBegin; k < newEnd; ++k)
                        {
                            var sample = eyeTrackingLog.samples[k];
                            if (sample.porRight.x != double.MinValue)
                            {
                                sum = sum.@add(new Vector2d(sample.porRight.x, sample.porRight.y));
                                n++;
                            }
                        }
                    }

                    // A segment with no usable point of regard gets no position and is marked
                    // removed. Otherwise it stores the narrowed bounds and the mean.
                    if (n != 0)
                    {
                        fixations[index] = new Tuple<int, int, Vector2d>(newBegin, newEnd, sum.mult(1.0 / n));
                    }
                    else
                    {
                        removed[index] = true;
                        removedCount++;
                    }
                }
            }

            if (parameter.MIN_DURATION_MS > 0)
            {
                // Minimum length converted to samples. Example: 83 ms at 60 Hz gives 4.98, so a
                // 5-sample segment is kept and a 4-sample one is dropped.
                var minSamples = parameter.MIN_DURATION_MS * 0.001 * sampleRate;
                for (var index = 0; index < fixations.Count; ++index)
                {
                    if (removed[index])
                        continue;
                    double duration = fixations[index].Item2 - fixations[index].Item1;
                    if (duration < minSamples)
                    {
                        removed[index] = true;
                        removedCount++;
                    }
                }
            }

            if (removedCount > 0)
            {
                // Builds the result from the unmarked segments in their original order.
                var kept = new List<Tuple<int, int, Vector2d>>(fixations.Count);
                for (var index = 0; index < fixations.Count; ++index)
                {
                    if (!removed[index])
                        kept.Add(fixations[index]);
                }

                fixations = kept;
            }

            return fixations;
        }
        
        /// <summary>
        /// Returns false if a requested eye carries the double.MinValue marker in the eye position
        /// field that is checked for it. An eye that is not requested is not checked.
        /// </summary>
        private static bool isSampleValid(eyelogic.GazeSample curGaze, bool checkLeft, bool checkRight)
        {
            if (checkLeft && curGaze.eyePositionLeft.x == double.MinValue)
            {
                return false;
            }

            if (checkRight && curGaze.eyePositionRight.y == double.MinValue)
            {
                return false;
            }

            return true;
        }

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
            // A default matrix signals that the stimulus plane has no transformation, and the
            // caller then treats the whole detection as failed.
            if (toWorld.Equals(default(Matrix2d3dH)))
                return null;

            // Every entry starts false. Samples skipped as invalid stay false unless a later
            // fixation sample backfills them as a bridged gap.
            var flags = new List<bool>(new bool[last - first]);
            // Largest gap still bridged. Example: 400 ms at 60 Hz gives 24, so up to 23 missing
            // samples between two valid ones are bridged.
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

                // Maps the point of regard to world coordinates with the matrix's upper 3x3 part,
                // then subtracts the eye position to get the gaze direction.
                var direction = new Vector3d(
                    toWorld.m00 * por.x + toWorld.m01 * por.y + toWorld.m02 - eye.x,
                    toWorld.m10 * por.x + toWorld.m11 * por.y + toWorld.m12 - eye.y,
                    toWorld.m20 * por.x + toWorld.m21 * por.y + toWorld.m22 - eye.z);

                var isFixation = false;
                if (previous >= 0 && (k - previous == 1 || k - previous - 1 < maxGapSamples))
                {
                    // Angular speed in deg/s, spread over the samples between the two valid ones.
                    // Example: 0.01 rad between consecutive samples at 60 Hz is about 0.573
                    // degrees times 60, or 34.4 deg/s, which is below the default threshold of
                    // 150.
                    var velocity = MathHelper.computeAngle(previousDirection, direction) * 180.0 / Math.PI * sampleRate / (k - previous);
                    isFixation = velocity < parameter.VELOCITY_THRESHOLD;
                }

                // The sum of unit vectors points along the mean direction of the fixation, so this
                // compares the sample against the fixation's mean gaze.
                if (isFixation && inFixation && MathHelper.computeAngle(fixationDirection, direction) * 180.0 / Math.PI > parameter.MAX_GAZE_DEVIATION_DEGREES)
                    isFixation = false;

                if (isFixation)
                {
                    if (inFixation)
                    {
                        // Marks the bridged samples with missing data between two fixation samples
                        // of the same fixation as part of it.
                        for (var j = previous + 1; j < k; ++j)
                            flags[j] = true;
                    }
                    else
                    {
                        // A new fixation starts its mean direction from zero, so no direction from
                        // an earlier fixation is carried over.
                        fixationDirection = default(Vector3d);
                    }

                    // Normalising first gives each sample the same weight in the summed direction.
                    var unit = direction.mult(1.0 / direction.norm());
                    fixationDirection = new Vector3d(fixationDirection.x + unit.x, fixationDirection.y + unit.y, fixationDirection.z + unit.z);
                    flags[k] = true;
                }

                // A sample that is not a fixation ends the current fixation. Only valid samples
                // update previous, so gaps are measured between valid samples.
                inFixation = isFixation;
                previous = k;
                previousDirection = direction;
            }

            return flags;
        }
    }
}
