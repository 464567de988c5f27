/*
 * Draws each recording's raw gaze path over a stimulus node. Each recording with tracking data and
 * an interval on the node gets a RawScanPathAnalysisControl. The control receives the valid raw
 * gaze samples mapped from recording pixels into stimulus pixels, with times relative to the
 * stimulus start, and is paired with a StimulusContentRawScanPath. The line chart overlay uses the
 * same content type.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using core.project;
using core.util;
using core.vecmath;
using eyelogic;
using Point2d = core.vecmath.Point2d;
using cydetra.gui.stimulus;
using System.Linq;
using System.Windows.Controls;

namespace cydetra.gui.analysis {
    /// <summary>
    /// Content that holds only a rectangle, a pixel size and a unit scale. Its z-index of
    /// int.MaxValue - 1 lifts it above content with lower indices, and cloning fails through an
    /// assertion and an InvalidOperationException.
    /// </summary>
    public class StimulusContentRawScanPath : StimulusContent {
        public override int BaseZIndex {
            get { return int.MaxValue - 1; }
        }

        public StimulusContentRawScanPath(Rect2d rect, Size size) {
            this.rect = rect;
            this.sizePx = size;
            scale = new Point(1, 1);
        }

        protected override StimulusContent cloneConcreteContent() {
            Assert.fail("Do not clone this overlay content!");
            throw new System.InvalidOperationException();
        }
    }

    public class RawDataScanPathOverlay : OverlayBase {
        public override bool IsDraggable => false;

        public override bool IsResizable => false;

        public override Dictionary<FrameworkElement, StimulusContent> visualize(IReadOnlyList<Recording> recordings, NodeStimulus node, Dictionary<Recording, Brush> color, PxConverter stimulusPxConverter) {
            // Capacity is the recording count; recordings skipped below simply leave fewer
            // entries.
            var result = new Dictionary<FrameworkElement, StimulusContent>(recordings.Count);

            double width = (double) core.settings.Default.StimulusWidth;
            double height = (double) core.settings.Default.StimulusHeight;

            foreach (var recording in recordings) {
                if (recording.eyeTrackingData == null) continue;
                var optionalInterval = recording.getTimeInterval(node);

                if (optionalInterval == null) continue;

                var transformationMatrixRecording = new PxConverter(
                    new Rect2d(0, 0, 
                        recording.eyeTrackingData.stimulusPlane.resolutionX, 
                        recording.eyeTrackingData.stimulusPlane.resolutionY));

                // Fixed 16:9 content rectangle centred on zero with height 2, as in the line chart
                // overlay.
                var aspectRatio = 16.0 / 9.0;

                var stimulusContentRawScanPath = new StimulusContentRawScanPath(
                    new Rect2d(-aspectRatio, -1, aspectRatio * 2, 2), new Size(width, height)
                );

                // Hit testing is off, so the path takes no mouse input from the elements below it;
                // color[recording] throws KeyNotFoundException if the recording has no brush.
                var rawScanPathAnalysisControl = new RawScanPathAnalysisControl() {
                    Width = width, Height = height, Color = color[recording], ID = recording.id,
                    IsHitTestVisible = false
                };

                var (startStimulus, endStimulus) = optionalInterval;

                foreach (var sample in recording.eyeTrackingData.samples) {
                    var timeStampUS = new TimePointUS(sample.timestampMicroSec);
                    // Samples must lie strictly inside the interval and have both raw coordinates
                    // different from double.MinValue.
                    if (startStimulus < timeStampUS && timeStampUS < endStimulus &&
                        sample.porRaw.x != double.MinValue && sample.porRaw.y != double.MinValue) {
                        var por = new Point2d(sample.porRaw.x, sample.porRaw.y);
                        var transformationPoint = transformationMatrixRecording.toS(por);
                        var positionOnStimulus = stimulusPxConverter.toPx(transformationPoint);
                        TimeSpan time = (TimeSpan) (timeStampUS - startStimulus);

                        rawScanPathAnalysisControl.AddDataPoint(new RawScanPathAnalysisControl.DataPoint {
                            timeMilliSec = time,
                            x = positionOnStimulus.x,
                            y = positionOnStimulus.y
                        });
                    }
                }

                result.Add(rawScanPathAnalysisControl, stimulusContentRawScanPath);
            }

            return result;
        }
    }
}
