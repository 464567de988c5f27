/*
 * Builds one scan path control per recording for a stimulus node. For each recording that has
 * preprocessed data and a time interval on the node, it takes the fixations inside that interval,
 * converts them to pixel positions, sizes each by its duration and feeds them in order to a
 * FixationScanPathAnalysisControl. Each control is returned as a dictionary key. Its value is a
 * fresh StimulusContentFixationScanPath that spans -16/9..16/9 by -1..1 and carries the stimulus
 * pixel size from settings.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using core.project;
using core.vecmath;

namespace cydetra.gui.analysis
{
    public class FixationDataScanPathOverlay : OverlayBase
    {

        public override bool IsDraggable => false;
        public override bool IsResizable => false;

        public override Dictionary<FrameworkElement, StimulusContent> visualize(IReadOnlyList<Recording> recordings, NodeStimulus node,
            Dictionary<Recording, Brush> color, PxConverter stimulusPxConverter)
        {
            Dictionary<FrameworkElement, StimulusContent> output = new Dictionary<FrameworkElement, StimulusContent>(recordings.Count);

            var tmp_width = core.settings.Default.StimulusWidth;
            var tmp_height = core.settings.Default.StimulusHeight;
            foreach (Recording recording in recordings)
            {
                // Stimuli should always have preprocessedData, stimulus tags don't for example.
                if (recording.preprocessedData == null) continue;

                var times = recording.getTimeInterval(node);
                if (times == null) continue;

                List<core.eventdetection.Fixation> fixationPointsInMS = recording.preprocessedData.getFixations();
                // The content rectangle is centered on the origin, 2 * ratio wide and 2 high, so x
                // runs from about -1.78 to 1.78.
                var ratio = 16.0 / 9.0;

                var tmp = new StimulusContentFixationScanPath(new Rect2d(-ratio, -1.0, ratio * 2.0, 2.0))
                {
                    // Define Screen size - size 
                    sizePx = new Size(tmp_width, tmp_height)
                };
                var fixationPointControl = new analysis.FixationScanPathAnalysisControl
                {
                    Width = tmp_width,
                    Height = tmp_height,
                    ID = recording.id,
                    IsHitTestVisible = false
                };

                var (startTime, stopTime) = times;
                foreach (var fixation in fixationPointsInMS)
                {
                    // Fixations whose x or y equals double.MinValue are dropped before toPx. The
                    // interval test uses strict bounds, so a fixation that starts exactly at
                    // startTime or ends exactly at stopTime is left out as well.
                    if (fixation.pos.x == double.MinValue || fixation.pos.y == double.MinValue) continue;
                    if (!(startTime < fixation.tStartUS && fixation.tEndUS < stopTime)) continue;

                    Point2d point = stimulusPxConverter.toPx(fixation.pos);

                    // The start is stored as an offset from the interval's start, so a fixation
                    // beginning at startTime + 2 s gets TimeMilliSec of 2 s.
                    DurationUS time = fixation.tStartUS - startTime;

                    // Diameter grows linearly with duration: with StimulusHeight 1080, a 0.5 s
                    // fixation gets 0.5 * 1080 / 5 = 108 px.
                    var fixSized = ((TimeSpan)fixation.durationUS).TotalSeconds * core.settings.Default.StimulusHeight / 5.0;
                    fixationPointControl.AddFixation(new analysis.FixationScanPathAnalysisControl.DataPoint()
                    {
                        TimeMilliSec =(TimeSpan) time,
                        DurationMilliSec =(TimeSpan) fixation.durationUS,
                        Size = fixSized,
                        X = point.x,
                        Y = point.y,
                        Color = color[recording],
                    });
                }
                output.Add(fixationPointControl, tmp);
            }
            return output;
        }
    }
}
