/*
 * The analysis tab. The user picks a stimulus node and one of its versions, ticks the recordings
 * that hold it and chooses one overlay. The replay pane then shows the node with that overlay over
 * the ticked recordings, and the X/T control shows the sensor channels of a ticked recording. The
 * time slider, the trailer length and play/pause choose the time interval shown; times are
 * relative to the node's start in each recording. Changing the event parameters runs the fixation
 * detection of every recording of the project again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using core.diagnostics;
using core.eventdetection;
using core.project;
using core.util;
using cydetra.gui.windows;
using cydetra.localization;

namespace cydetra.gui.analysis
{
    public partial class AnalysisControl : UserControl
    {
        private Project _project;
        /// <summary>
        /// The node version shown, or null when the project has no stimulus node.
        /// </summary>
        private NodeStimulus _activeNode;
        private ReplayPane.OverlayType _overlayType = ReplayPane.OverlayType.RAW;
        /// <summary>
        /// The recordings that hold the active node, each with its colour; recordingList holds one
        /// check box per recording, with the recording in its Tag.
        /// </summary>
        private List<Recording> _recordings = new List<Recording>();
        private Dictionary<Recording, Brush> _palette = new Dictionary<Recording, Brush>();
        private ETEventDetection.EventParameters _eventParameters = new ETEventDetection.EventParameters();
        /// <summary>
        /// While running, each tick moves the time slider on by the time passed since the last tick.
        /// </summary>
        private DispatcherTimer _playTimer;
        private DateTime _lastTick;

        public AnalysisControl()
        {
            InitializeComponent();

            // dragging a KPI or an AOI and adding an AOI are recorded in the pane's history
            replayPane.setHistory(new History());

            overlayControl.ScanPathRawButton.ButtonClicked += onScanPathRawClicked;
            overlayControl.ScanPathFixButton.ButtonClicked += onScanPathFixClicked;
            overlayControl.KPIButton.ButtonClicked += onKPIClicked;
            overlayControl.HeatMapButton.ButtonClicked += onHeatMapClicked;
            overlayControl.LineChartButton.ButtonClicked += onLineChartClicked;

            _playTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(40) };
            _playTimer.Tick += onPlayTimerTick;
        }

        public void onProjectSelected(object sender, Project project)
        {
            if (_project != null) _project.RecordingListChanged -= onRecordingListChanged;
            _project = project;
            if (_project != null) _project.RecordingListChanged += onRecordingListChanged;

            if (IsLoaded) updateStimulusList();
        }

        private void onRecordingListChanged(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (IsLoaded) setActiveNode(_activeNode);
            }));
        }

        private void onLoaded(object sender, RoutedEventArgs e)
        {
            Logging.info(this);
            updateStimulusList();
        }

        private void onUnloaded(object sender, RoutedEventArgs e)
        {
            Logging.info(this);
            _playTimer.Stop();
        }

        #region Node and recording choice

        private void updateStimulusList()
        {
            var previous = stimulusBox.SelectedItem as VersionedNodeStimulus;
            var nodes = _project?.experimentSetup?.nodes.OfType<VersionedNodeStimulus>().ToList() ?? new List<VersionedNodeStimulus>();

            // detached while refilling, so the node is set once below
            stimulusBox.SelectionChanged -= onStimulusSelectionChanged;
            stimulusBox.ItemsSource = nodes;
            stimulusBox.SelectedIndex = nodes.Contains(previous) ? nodes.IndexOf(previous) : (nodes.Count > 0 ? 0 : -1);
            stimulusBox.SelectionChanged += onStimulusSelectionChanged;

            updateVersionList();
        }

        private void updateVersionList()
        {
            var versions = (stimulusBox.SelectedItem as VersionedNodeStimulus)?.versionedNodes.ToList();
            // keeps the version shown before, otherwise opens the newest one
            int index = versions?.IndexOf(_activeNode) ?? -1;

            versionBox.SelectionChanged -= onVersionSelectionChanged;
            versionBox.ItemsSource = versions;
            versionBox.SelectedIndex = (index < 0 && versions != null) ? versions.Count - 1 : index;
            versionBox.SelectionChanged += onVersionSelectionChanged;

            setActiveNode(versionBox.SelectedItem as NodeStimulus);
        }

        private void onStimulusSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            updateVersionList();
        }

        private void onVersionSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            setActiveNode(versionBox.SelectedItem as NodeStimulus);
        }

        /// <summary>
        /// Lists the recordings that hold the node, sets the time range to the longest of their
        /// intervals and shows the whole of it.
        /// </summary>
        private void setActiveNode(NodeStimulus node)
        {
            _playTimer.Stop();
            _activeNode = node;
            _recordings.Clear();
            _palette.Clear();
            recordingList.Items.Clear();

            TimeSpan length = TimeSpan.Zero;
            if (_activeNode != null)
            {
                for (int i = 0; i < _project.recordings.Count; i++)
                {
                    var recording = _project.recordings[i];
                    var interval = recording.getTimeInterval(_activeNode);
                    if (interval == null) continue;

                    _recordings.Add(recording);
                    // the index in the project keeps each recording's colour on every node
                    _palette.Add(recording, AnalysisUtil.getRecordingBrush(i));

                    var box = new CheckBox { Content = recording.name, Foreground = _palette[recording], IsChecked = true, Tag = recording };
                    box.Checked += onRecordingCheckChanged;
                    box.Unchecked += onRecordingCheckChanged;
                    recordingList.Items.Add(box);

                    var nodeLength = (TimeSpan)(interval.Item2 - interval.Item1);
                    if (length < nodeLength) length = nodeLength;
                }
            }

            timeSlider.Maximum = length.TotalMilliseconds;
            trailerSlider.Maximum = length.TotalMilliseconds;
            trailerSlider.Value = trailerSlider.Maximum;
            timeSlider.Value = timeSlider.Maximum;

            updateAnalysis();
        }

        private void onRecordingCheckChanged(object sender, RoutedEventArgs e)
        {
            selectRecordings();
        }

        #endregion

        #region Overlays

        private void onScanPathRawClicked(object sender, RoutedEventArgs e)
        {
            setOverlay(ReplayPane.OverlayType.RAW);
        }

        private void onScanPathFixClicked(object sender, RoutedEventArgs e)
        {
            setOverlay(ReplayPane.OverlayType.FIXATION);
        }

        private void onKPIClicked(object sender, RoutedEventArgs e)
        {
            setOverlay(ReplayPane.OverlayType.KPI);
        }

        private void onHeatMapClicked(object sender, RoutedEventArgs e)
        {
            setOverlay(ReplayPane.OverlayType.HEATMAP);
        }

        private void onLineChartClicked(object sender, RoutedEventArgs e)
        {
            setOverlay(ReplayPane.OverlayType.LINECHART);
        }

        private void setOverlay(ReplayPane.OverlayType overlayType)
        {
            _overlayType = overlayType;
            updateAnalysis();
        }

        /// <summary>
        /// Rebuilds the pane and the X/T charts for the active node: node contents first, then the
        /// overlay's elements, then the recording selection and the time interval.
        /// </summary>
        private void updateAnalysis()
        {
            // the node again also clears the elements of the previous overlay
            replayPane.setStimulusNode(_activeNode, false);
            if (_activeNode != null)
            {
                replayPane.setOverlay(_overlayType);
                replayPane.initAnalysisContent(_recordings, _palette);
            }

            // the charts take their height from the laid-out control, which is 0 while collapsed
            xtControl.Visibility = Visibility.Visible;
            xtControl.UpdateLayout();
            xtControl.setStimulusNode(_activeNode);
            xtControl.initAnalysisContent(_recordings, null);

            selectRecordings();
        }

        private void selectRecordings()
        {
            foreach (CheckBox box in recordingList.Items)
            {
                var recording = (Recording)box.Tag;
                bool selected = box.IsChecked == true;
                // the overlays hold only recordings with eye-tracking events
                if (recording.preprocessedData != null) replayPane.selectRecording(recording, selected);
                if (selected && recording.lslData != null) xtControl.selectRecording(recording, _palette[recording]);
            }
            updateTimeInterval();
        }

        #endregion

        #region Time

        /// <summary>
        /// The interval ends at the current time and reaches back by the trailer length, but not
        /// before the node's start.
        /// </summary>
        private void updateTimeInterval()
        {
            var tEnd = TimeSpan.FromMilliseconds(timeSlider.Value);
            var tStart = TimeSpan.FromMilliseconds(Math.Max(0.0, timeSlider.Value - trailerSlider.Value));

            currentTimeLabel.Content = string.Format("{0:0} ms", tEnd.TotalMilliseconds);
            intervalStartLabel.Content = string.Format("{0:0} ms", tStart.TotalMilliseconds);
            intervalEndLabel.Content = string.Format("{0:0} ms", tEnd.TotalMilliseconds);

            replayPane.setTimeInterval(tStart, tEnd);
            xtControl.setTimeInterval(tStart, tEnd);
        }

        private void onTimeChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            updateTimeInterval();
        }

        private void onPlayPauseClicked(object sender, RoutedEventArgs e)
        {
            if (_playTimer.IsEnabled)
            {
                _playTimer.Stop();
                return;
            }

            // playing from the end starts again at the node's start
            if (timeSlider.Value >= timeSlider.Maximum) timeSlider.Value = 0;
            _lastTick = DateTime.Now;
            _playTimer.Start();
        }

        private void onPlayTimerTick(object sender, EventArgs e)
        {
            var now = DateTime.Now;
            double value = timeSlider.Value + (now - _lastTick).TotalMilliseconds;
            _lastTick = now;

            if (value >= timeSlider.Maximum)
            {
                value = timeSlider.Maximum;
                _playTimer.Stop();
            }
            timeSlider.Value = value;
        }

        private void onBackToStartClicked(object sender, RoutedEventArgs e)
        {
            timeSlider.Value = 0;
        }

        private void onForwardToEndClicked(object sender, RoutedEventArgs e)
        {
            timeSlider.Value = timeSlider.Maximum;
        }

        #endregion

        private void onAddAOIClicked(object sender, RoutedEventArgs e)
        {
            // the next click on the pane places the AOI
            if (_activeNode != null) replayPane.setAddMode();
        }

        /// <summary>
        /// Runs the fixation detection of every recording of the project again with the parameters
        /// the user confirms, then rebuilds the analysis.
        /// </summary>
        private void onEventParameterClicked(object sender, RoutedEventArgs e)
        {
            if (_project == null) return;

            var window = new EventParameterWindow
            {
                Owner = Window.GetWindow(this),
                windowTitle = Tr.t["Event parameter"],
                messageIcon = EventParameterWindow.AssetValue.None,
                parameters = _eventParameters
            };
            if (window.ShowDialog() != true) return;

            try
            {
                _eventParameters = window.parameters;
            }
            catch (FormatException ex)
            {
                Logging.error(this, LogTag.UI, ex.Message);
                return;
            }

            foreach (var recording in _project.recordings)
            {
                recording.preprocess(_eventParameters);
            }
            setActiveNode(_activeNode);
        }
    }
}
