/*
 * Builds a single heat map from the fixations of every recording that shows the given stimulus
 * node. One HeatMapControl is shared by all recordings and paired with one StimulusContentHeatmap,
 * so the returned dictionary always holds exactly one entry, even when no recording contributes
 * data. Each qualifying recording is registered as a participant first. Its fixations are then
 * converted to stimulus pixels and added with times relative to the stimulus start.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using core.analysis;
using core.project;
using core.vecmath;

namespace cydetra.gui.analysis {
    public class HeatMapOverlay : OverlayBase {
        public override bool IsDraggable {
            get { return false; }
        }

        public override bool IsResizable {
            get { return false; }
        }

        public override Dictionary<FrameworkElement, StimulusContent> visualize(IReadOnlyList<Recording> recordings, NodeStimulus node, Dictionary<Recording, Brush> color, PxConverter stimulusPxConverter) {
            double width = (double) core.settings.Default.StimulusWidth;
            double height = (double) core.settings.Default.StimulusHeight;
            double aspectRatio = width / height;
            HeatMapControl heatMapControl = new HeatMapControl((int)width, (int)height);
            Size sizePx = new Size(width, height);
            // The content rectangle is centred on zero with height 2 and width twice the aspect
            // ratio; for a 1920 by 1080 setting it spans about -1.78 to 1.78 horizontally and -1
            // to 1 vertically.
            StimulusContentHeatmap stimulusContentHeatmap = new StimulusContentHeatmap(new Rect2d(-aspectRatio, -1, aspectRatio * 2, 2), sizePx) ;
            var result = new Dictionary<FrameworkElement, StimulusContent>();
            result.Add(heatMapControl, stimulusContentHeatmap);

            foreach (var recording in recordings) {
                // only calculate if stimulus is playing
                if (recording.preprocessedData == null) continue;
                var optionalInterval = recording.getTimeInterval(node);
                if (optionalInterval == null) continue;

                var getFixations = recording.preprocessedData.getFixations();
                var (startStimulus, endStimulus) = optionalInterval;

                // The participant is registered even if none of its fixations pass the check
                // below.
                heatMapControl.addParticipant(recording.id);
                foreach (var fix in getFixations) {
                    // validate fixation data
                    var fixation = fix;
                    // A fixation counts only if both coordinates differ from double.MinValue and
                    // it lies strictly inside the interval; one that starts or ends exactly on a
                    // boundary, or overlaps it, is dropped.
                    if (fixation.pos.x != double.MinValue && fixation.pos.y != double.MinValue && startStimulus < fixation.tStartUS && fixation.tEndUS < endStimulus) {
                        Point2d pxPoint = stimulusPxConverter.toPx(fixation.pos);
                        DurationUS timePoint = fixation.tStartUS - startStimulus;

                        // Rounding to one decimal and then casting truncates toward zero, so 12.46
                        // becomes 12.5 and then 12, and -3.7 becomes -3.
                        var dataPoint = new HeatMapAsyncAccess.DataPoint {
                            position = new Point2i((int)Math.Round(pxPoint.x, 1), (int)Math.Round(pxPoint.y, 1)),
                            timePoint = timePoint, duration = fixation.durationUS
                        };

                        heatMapControl.addParticipantDataPoint(recording.id, dataPoint);
                    }
                }
            }

            return result;
        }
    }
}
