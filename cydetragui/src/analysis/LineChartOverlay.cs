/*
 * Builds one line chart per recording over a stimulus node, plotting each raw gaze sample's
 * distance from the stimulus pixel origin over time, together with the recording's fixations. A
 * first pass finds the longest stimulus interval among all recordings, so every chart shares one
 * time length. A second pass fills a ChartControl for each recording with tracking data and pairs
 * it with a StimulusContentRawScanPath. Distances are scaled so the largest one in a recording
 * reaches the chart height, and preprocessData runs only after all points are added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using core.eventdetection;
using core.project;
using core.util;
using core.vecmath;
using eyelogic;
using Point2d = core.vecmath.Point2d;

namespace cydetra.gui.analysis {
    public class LineChartOverlay : OverlayBase {

        public override bool IsDraggable => false;

        public override bool IsResizable => false;

        public override Dictionary<FrameworkElement, StimulusContent> visualize(
            IReadOnlyList<Recording> recordings, 
            NodeStimulus node, 
            Dictionary<Recording, Brush> color, 
            PxConverter stimulusPxConverter
        ) {
            var result = new Dictionary<FrameworkElement, StimulusContent>(recordings.Count);

            double width = (double) core.settings.Default.StimulusWidth;
            double height = (double) core.settings.Default.StimulusHeight;

            // Starting at TimeSpan.MinValue makes any real interval larger; with intervals of 5 s
            // and 8 s the result is 8 s. Recordings without tracking data still take part in this
            // pass.
            var stimulusLength = TimeSpan.MinValue;

            foreach (var recording in recordings) {
                var optionalInterval = recording.getTimeInterval(node);

                if (optionalInterval == null) continue;

                var timeInterval = (TimeSpan) (optionalInterval.Item2 - optionalInterval.Item1);
                var stimulusLengths = stimulusLength.TotalMilliseconds > timeInterval.TotalMilliseconds
                    ? stimulusLength
                    : timeInterval;

                stimulusLength = stimulusLengths;
            }

            foreach (var recording in recordings) {
                if (recording.eyeTrackingData == null) continue;
                var optionalInterval = recording.getTimeInterval(node);

                if (optionalInterval == null) continue;

                var transformationMatrixRecording = new PxConverter(
                    new Rect2d(
                        0, 0, 
                        recording.eyeTrackingData.stimulusPlane.resolutionX, 
                        recording.eyeTrackingData.stimulusPlane.resolutionY
                    )
                );

                // The content rectangle uses a fixed 16:9 ratio, spanning about -1.78 to 1.78
                // horizontally and -1 to 1 vertically, independent of the width and height
                // settings.
                var aspectRatio = 16.0 / 9.0;

                var stimulusContentRawScanPath = new StimulusContentRawScanPath (
                    new Rect2d(-aspectRatio, -1, aspectRatio * 2, 2), new Size(width, height)
                );
                // color[recording] throws KeyNotFoundException when the recording has no brush.
                var chartControl = new ChartControl {
                    Width = width, Height = height, Color = color[recording], ID = recording.id, IsHitTestVisible = false,
                    stimulusLength = stimulusLength
                };
                var (startStimulus, endStimulus) = optionalInterval;

                if (recording.preprocessedData != null) {
                    var fixations = recording.preprocessedData.getFixations();
                    foreach (var fix in fixations) {
                        var fixation = fix;
                        // Fixations must lie strictly inside the interval; their times are made
                        // relative to the start while their positions are passed unchanged.
                        if (startStimulus < fixation.tStartUS && fixation.tEndUS < endStimulus)
                            chartControl.AddFixationDataPoint(new ChartControl.FixationDataPoint {
                                tStart = fixation.tStartUS - startStimulus, tEnd = fixation.tEndUS - startStimulus,
                                x = fixation.pos.x, y = fixation.pos.y
                            });
                    }
                }

                var maxY = double.MinValue;
                var dataPoints = new List<ChartControl.DataPoint>();

                foreach (var sample in recording.eyeTrackingData.samples) {
                    var timeStampUS = new TimePointUS(sample.timestampMicroSec);
                    if (startStimulus < timeStampUS && timeStampUS < endStimulus &&
                        sample.porRaw.x != double.MinValue && sample.porRaw.y != double.MinValue) {
                        var por = new Point2d(sample.porRaw.x, sample.porRaw.y);
                        var transformationPoint = transformationMatrixRecording.toS(por);
                        var positionOnStimulus = stimulusPxConverter.toPx(transformationPoint);
                        TimeSpan time = timeStampUS - startStimulus;

                        // The plotted value is the distance from the pixel origin, so a point at
                        // (300, 400) gives 500.
                        var z = Math.Sqrt(
                            Math.Pow(positionOnStimulus.x, 2)
                            + Math.Pow(positionOnStimulus.y, 2)
                        );

                        maxY = Math.Max(maxY, z);
                        dataPoints.Add(new ChartControl.DataPoint { timestamp = time, x = z });
                    }
                }

                // Scaling by height / maxY maps the largest distance to the chart height; with
                // height 1080 and maxY 2000 the factor is 0.54, so 500 becomes 270.
                var scale = height / maxY;

                foreach (var dataPoint in dataPoints) {
                    dataPoint.x *= scale;
                    chartControl.addDataPoint(dataPoint, recording.name);
                }
                chartControl.preprocessData();

                result.Add(chartControl, stimulusContentRawScanPath);
            }

            return result;
        }
    }
}
