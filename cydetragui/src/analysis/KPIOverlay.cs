/*
 * Creates one KPIElement for each AOI of a stimulus node and feeds it the gaze samples of every
 * recording that shows the node. Each element is paired with a StimulusContentKPI placed near the
 * AOI's origin and stored back on the AOI content; contents that are not AOIs yield nothing.
 * Samples are mapped from recording pixels through stimulus space into stimulus pixels, the same
 * space as the AOI rectangle passed to the element.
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
using System.Windows.Controls;

namespace cydetra.gui.analysis {
    /// <summary>
    /// Rectangle content that carries a KPIElement. Its z-index of int.MaxValue - 1 places it above
    /// content with lower indices, and cloning it fails through an assertion followed by an
    /// InvalidOperationException.
    /// </summary>
    class StimulusContentKPI : StimulusContentRectangle {
        public override int BaseZIndex {
            get { return int.MaxValue - 1; }
        }

        public StimulusContentKPI(Rect2d customContentAspect, string name_) : base(customContentAspect) {
            name = name_;
        }

        protected override StimulusContent cloneConcreteContent() {
            Assert.fail("Do not clone a content KPI!");
            throw new System.InvalidOperationException();
        }
    }

    public class KPIOverlay : OverlayBase {

        public override bool IsDraggable => true;

        public override bool IsResizable => false;

        public override Dictionary<FrameworkElement, StimulusContent> visualize(IReadOnlyList<Recording> recordings, NodeStimulus node, Dictionary<Recording, Brush> color, PxConverter stimulusPxConverter) {
            var result = new Dictionary<FrameworkElement, StimulusContent>();

            // Find aois
            foreach (var content in node.contents) {
                if (content is StimulusContentAoi aoiContent) {
                    // The KPI box is moved 0.3 units left and up from the AOI rectangle's origin
                    // and has a fixed size of 0.4 by 0.4 in the units of content.rect, regardless
                    // of the AOI's size.
                    var kpiContent = new StimulusContentKPI(new Rect2d(content.rect.x - 0.3, content.rect.y - 0.3, 0.4, 0.4), aoiContent.name);
                    var kpiElement = new KPIElement() {
                        AOIName = aoiContent.name,
                        BackgroundBrush = AnalysisUtil.getBrush(aoiContent),
                        ForegroundBrush = AnalysisUtil.getForegroundBrush(AnalysisUtil.getBrush(aoiContent)),
                        IsHitTestVisible = true
                    };

                    aoiContent.kpiElement = kpiElement;

                    foreach (var recording in recordings) {
                        if (recording.eyeTrackingData == null) continue;
                        var interval = recording.getTimeInterval(node);
                        if (interval == null) continue;

                        var (startStimulus, stopStimulus) = interval;

                        // Maps between the recording's stimulus plane in pixels and stimulus
                        // space; toS below converts recorded gaze into that space.
                        var transformationMatrixRecording = new PxConverter(
                                                                new Rect2d(0, 0,
                                                                    recording.eyeTrackingData.stimulusPlane.resolutionX,
                                                                    recording.eyeTrackingData.stimulusPlane.resolutionY)
                                                                );

                        var stimulusPxRect = stimulusPxConverter.toPx(content.rect);

                        // The AOI rectangle is the same for every recording, but it is assigned
                        // only once a recording with tracking data and an interval reaches this
                        // point.
                        kpiElement.AddAOIPosition(stimulusPxRect);

                        var dataSet = new List<KPIElement.DataPoint>();
                        foreach (var sample in recording.eyeTrackingData.samples) {
                            var timeStampUS = new TimePointUS(sample.timestampMicroSec);
                            // Only samples strictly inside the interval with valid filtered gaze
                            // are kept; double.MinValue in either coordinate marks a sample as
                            // invalid.
                            if (startStimulus < timeStampUS && timeStampUS < stopStimulus) {
                                if (sample.porFiltered.x != double.MinValue &&
                                    sample.porFiltered.y != double.MinValue) {
                                    var por = new Point2d(sample.porFiltered.x, sample.porFiltered.y);
                                    var transformationPoint = transformationMatrixRecording.toS(por);
                                    var positionOnStimulus = stimulusPxConverter.toPx(transformationPoint);
                                    var time = timeStampUS - startStimulus;

                                    // Times are relative to the stimulus start, and each sample
                                    // gets a fixed duration of 1 ms.
                                    dataSet.Add(new KPIElement.DataPoint { 
                                                    timeMilliSec = time, 
                                                    durationMilliSec = TimeSpan.FromMilliseconds(1), 
                                                    position = positionOnStimulus,
                                                    name = recording.name
                                                });
                                }
                            }
                        }

                        // Fixations are null when the recording has no preprocessed data. A second
                        // recording with the same id would make AddDataSet throw.
                        kpiElement.AddDataSet(recording.id, dataSet, recording.preprocessedData?.getFixations());
                    }
                    result.Add(kpiElement, kpiContent);
                }
            }
            return result;
        }
    }
}
