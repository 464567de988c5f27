/*
 * Draws one stacked chart per sensor channel over a stimulus timeline, either from recorded sensor
 * data or from a live stream. For recorded data, setStimulusNode must come first, because
 * initAnalysisContent and selectRecording both read each recording's time interval for that node;
 * selectRecording and then setTimeInterval follow. For live data, initRealtimeContent builds the
 * charts and addLSLSample then feeds them one sample at a time. All paths share the chart list and
 * the last time interval, and the resize handler reapplies that interval.
 */
using core;
using core.diagnostics;
using core.project;
using core.sensors;
using core.util;
using core.vecmath;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace cydetra.gui.analysis
{
    public partial class XTControl : UserControl
    {
        /// <summary>
        /// Null until one of the init methods runs and again after unload; every public method
        /// except the init methods returns early while it is null.
        /// </summary>
        List<ChartControl> _charts;
        core.project.NodeStimulus _activeNode;
        /// <summary>
        /// Last interval passed to the charts, kept so a resize or a live sample can redraw the
        /// same range.
        /// </summary>
        private TimeSpan _tIntervalStart;
        private TimeSpan _tIntervalEnd;
        /// <summary>
        /// Number of charts built; also the number of values read from each sample, so every sample
        /// must carry at least this many entries.
        /// </summary>
        public int channels;
        public XTControl()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Sets the <see cref="core.project.NodeStimulus"/> for which the analysis should be showed.
        /// </summary>
        public void setStimulusNode(core.project.NodeStimulus node)
        {
            _activeNode = node;
        }

        /// <summary>
        /// Rebuilds all charts from scratch, fills them with every recording's samples that fall
        /// inside the active node's interval, and preprocesses them once at the end.
        /// </summary>
        public void initAnalysisContent(IReadOnlyList<core.project.Recording> recordings, core.project.Recording selectedRecording)
        {
            bool recordingExists = false;
            // Index of the first recording that has sensor data; its channel count sets the
            // number of charts unless a recording is selected.
            var recordingIndex = 0;

            // get lslData from one of the recordings in this node
            for (int i = 0; i < recordings.Count; i++)
            {
                if (recordings[i].lslData != null)
                {
                    recordingIndex = i;
                    recordingExists = true;
                    Visibility = Visibility.Visible;
                    break;
                }
            }
            if (!recordingExists)
            {
                // With no sensor data in any recording the control hides itself and the old charts
                // stay untouched.
                Visibility = Visibility.Collapsed;
                return;
            }

            TimeSpan stimulusLength;
            if (selectedRecording == null || selectedRecording.lslData == null)
            {
                if (recordings.Count == 0)
                    return;
                if (recordings.Count == 1)
                {
                    channels = recordings[recordingIndex].lslData.channels;
                    stimulusLength = getStimulusLength(recordings);
                }
                else
                {
                    channels = recordings[recordingIndex].lslData.channels;
                    stimulusLength = getStimulusLength(recordings);
                }
            }
            else
            {
                channels = selectedRecording.lslData.channels;
                stimulusLength = getStimulusLength(recordings);
            }

            _charts = new List<ChartControl>();
            chartStackPanel.Children.Clear();

            // Height is read once here, so each chart gets an equal share fixed at build time,
            // e.g. 300 px and 4 channels gives 75 px per chart; the resize handler later changes
            // widths only.
            var stackPanelHeight = chartStackPanel.ActualHeight;
            for (int i = 0; i < channels; i++)
            {
                var chart = new ChartControl()
                {
                    Width = ActualWidth,
                    Height = stackPanelHeight / channels,
                    Label = $"channel{i + 1}",
                    IsHitTestVisible = false,
                    stimulusLength = stimulusLength,
                    targetHeight = stackPanelHeight / channels
                };
                _charts.Add(chart);
                chartStackPanel.Children.Add(chart);
            }

            foreach (var recording in recordings)
            {
                if (recording.lslData != null)
                {
                    var interval = recording.getTimeInterval(_activeNode);
                    if (interval != null)
                    {
                        var (tStart, tEnd) = interval;
                        // Relative time of the last sample added for this recording; starting at
                        // MinValue lets the first sample through.
                        TimeSpan tTemp = TimeSpan.MinValue;
                        foreach (var lslSample in recording.lslData.samples)
                        {
                            // Sample time is turned into whole microseconds, e.g. 1.5 ms becomes
                            // 1500, to compare against the interval bounds.
                            var time = new TimePointUS(Convert.ToInt64(lslSample.time.TotalMilliseconds * 1000));
                            // Both bounds are exclusive, so a sample lying exactly on the start or
                            // end is dropped.
                            if (tStart < time && time < tEnd)
                            {
                                TimeSpan timestamp = (time - tStart);
                                // Skips a sample that is earlier than the one added before it, so
                                // each recording's series only moves forward in time; e.g. at 10,
                                // 12 and 11 ms, the 11 ms sample is dropped, while an equal time
                                // is kept.
                                if (tTemp > timestamp)
                                    continue;
                                for (int i = 0; i < _charts.Count; i++)
                                {
                                    // Chart i takes channel i of the sample, tagged with the
                                    // recording name so one chart can hold several recordings'
                                    // series.
                                    _charts[i].addDataPoint(new ChartControl.DataPoint
                                    {
                                        timestamp = timestamp,
                                        x = lslSample.samples[i]
                                    }, recording.name);
                                }
                                tTemp = timestamp;
                            }
                        }
                    }
                }
            }

            for (int i = 0; i < _charts.Count; i++)
            {
                _charts[i].preprocessData();
            }
        }

        /// <summary>
        /// Longest interval of the active node over the recordings with sensor data: the charts
        /// hold only the node's samples, with times relative to the node's start.
        /// </summary>
        private TimeSpan getStimulusLength(IReadOnlyList<core.project.Recording> recordings)
        {
            TimeSpan stimulusLength = TimeSpan.Zero;
            foreach (var recording in recordings)
            {
                var interval = recording.lslData != null ? recording.getTimeInterval(_activeNode) : null;
                if (interval != null && stimulusLength < (TimeSpan)(interval.Item2 - interval.Item1))
                    stimulusLength = (TimeSpan)(interval.Item2 - interval.Item1);
            }
            return stimulusLength;
        }

        /// <summary>
        /// Shows the given data on the corresponding graph with the given color. Call <see cref="initAnalysisContent"/> first.
        /// </summary>
        public void selectRecording(Recording recording, System.Windows.Media.Brush color)
        {
            // Does nothing until the charts exist, or when the recording has no data or no
            // interval for the active node.
            if (_charts == null) { return; }

            if (recording.lslData == null) { return; }

            var interval = recording.getTimeInterval(_activeNode);
            if (interval == null) { return; }

            for (int i = 0; i < _charts.Count; i++)
            {
                // All charts share one color for the chosen recording.
                _charts[i].Color = color;
                _charts[i].selectRecording(recording, true);
            }
        }

        /// <summary>
        /// Set the time interval displayed in the graphs. Call this as the last routine after a recording is selected, a new graph item is added or anything else that might have changed the graph.
        /// </summary>
        public void setTimeInterval(TimeSpan tStart, TimeSpan tEnd)
        {
            // MaxValue is rejected as an end, so callers must pass a real end time.
            Assert.assert(tEnd < TimeSpan.MaxValue);

            // A zero-to-zero pair is ignored and not stored, so the previous interval stays in
            // force.
            if (tStart == TimeSpan.Zero && tEnd == TimeSpan.Zero)
                return;

            // Stored even when no charts exist yet, so the next resize or live sample uses it.
            _tIntervalStart = tStart;
            _tIntervalEnd = tEnd;

            if (_charts == null || _charts.Count == 0) { return; }

            for (int i = 0; i < _charts.Count; i++)
            {
                _charts[i].setTimeInterval(tStart, tEnd);
            }
        }

        /// <summary>
        /// Sets the X axis to the given data.
        /// </summary>
        /// <param name="channels">number of LSL channels</param>
        /// <param name="stimulusLength">the length of the x axis</param>
        public void initRealtimeContent(int channels, TimeSpan stimulusLength)
        {
            // Live mode starts with the whole stimulus length as the visible range.
            this.channels = channels;
            _tIntervalStart = TimeSpan.Zero;
            _tIntervalEnd = stimulusLength;


            _charts = new List<ChartControl>();
            chartStackPanel.Children.Clear();

            var stackPanelHeight = chartStackPanel.ActualHeight;
            for (int i = 0; i < this.channels; i++)
            {
                var chart = new ChartControl()
                {
                    Width = ActualWidth,
                    Height = stackPanelHeight / this.channels,
                    Label = $"c{i + 1}",
                    IsHitTestVisible = false,
                    Color = Brushes.Black,
                    stimulusLength = stimulusLength,
                    targetHeight = stackPanelHeight / this.channels
                };
                _charts.Add(chart);
                chartStackPanel.Children.Add(chart);
            }

        }

        /// <summary>
        /// Each sample is added to every chart with its own absolute time, and every chart is then
        /// preprocessed and redrawn at once, so the cost grows with each sample.
        /// </summary>
        public void addLSLSample(LSLSample sample, Brush color)
        {
            if (_charts == null) { return; }
            // A sample with no values is skipped; otherwise channel i is read for chart i.
            if (sample.samples.Count == 0) { return; }

            for (int i = 0; i < _charts.Count; i++)
            {
                // The color is applied again on every sample, so the most recent caller's brush
                // wins.
                _charts[i].Color = color;
                _charts[i].addDataPoint(new ChartControl.DataPoint
                {
                    timestamp = sample.time,
                    x = sample.samples[i]
                }, "");
                _charts[i].preprocessData();
                _charts[i].setTimeInterval(_tIntervalStart, _tIntervalEnd);
            }
        }

        #region events

        private void onSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (_charts == null) { return; }
            foreach (ChartControl chart in _charts)
            {
                chart.Width = ActualWidth;
            }
            // Reapplying the stored interval redraws the charts at the new width.
            setTimeInterval(_tIntervalStart, _tIntervalEnd);
        }

        private void onLoaded(object sender, RoutedEventArgs e)
        {
            Logging.info(this, LogTag.INFO, "");
        }

        private void onUnloaded(object sender, RoutedEventArgs e)
        {
            Logging.info(this, LogTag.INFO, "");
            // Dropping the charts turns later calls into no-ops until an init method runs again.
            _charts = null;
            chartStackPanel.Children.Clear();
        }

        #endregion
    }
}
