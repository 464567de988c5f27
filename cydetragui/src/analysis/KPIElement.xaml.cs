/*
 * Shows per-AOI gaze statistics as formatted strings, bound to the XAML through dependency
 * properties. AddDataSet stores gaze samples per recording and AddAOIPosition stores the AOI
 * rectangle. Each change of time window or recording selection reruns processActiveRecordings,
 * which walks the samples of all active recordings and writes entry time, dwell time, hit count
 * and hit ratio. Samples and AOI rectangle must share one pixel space for the containment test to
 * mean anything. Adding a data set resets the window without recomputing, so the strings change
 * only on the next setTime, setTimeInterval or selection change.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using core.eventdetection;
using core.project;
using core.vecmath;
using core.util;
using cydetra.gui.stimulus;

namespace cydetra.gui.analysis {
    /// <summary>
    /// Interaction logic for KPIElement.xaml
    /// </summary>
    public partial class KPIElement : BaseContentElement {

        /// <summary>
        /// One gaze sample; the statistics read only timeMilliSec and position.
        /// </summary>
        public class DataPoint {
            public TimeSpan timeMilliSec;
            public TimeSpan durationMilliSec;
            public Point2d position;
            public string name;
        }

        public class KPIAnalysis {

        }

        /// <summary>
        /// Each property is registered under a name ending in Binding rather than the CLR property
        /// name, with null as default, so the statistic strings stay null until the first
        /// recomputation.
        /// </summary>
        public static readonly DependencyProperty AOINameProperty = DependencyProperty.Register("AOINameBinding", typeof(string), typeof(KPIElement), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty DwellTimeStatisticProperty = DependencyProperty.Register("DwellTimeStatisticBinding", typeof(string), typeof(KPIElement), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty EntryTimeStatisticProperty = DependencyProperty.Register("EntryTimeStatisticBinding", typeof(string), typeof(KPIElement), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty HitCountStatisticProperty = DependencyProperty.Register("HitCountStatisticBinding", typeof(string), typeof(KPIElement), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty HitRatioStatisticProperty = DependencyProperty.Register("HitRatioStatisticBinding", typeof(string), typeof(KPIElement), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty AverageFixationAverageStatisticProperty = DependencyProperty.Register("AverageFixationAverageStatisticBinding", typeof(string), typeof(KPIElement), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty FirstFixationDurationStatisticProperty = DependencyProperty.Register("FirstFixationDurationStatisticBinding", typeof(string), typeof(KPIElement), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty FixationCountStatisticProperty = DependencyProperty.Register("FixationCountStatisticBinding", typeof(string), typeof(KPIElement), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty BackgroundBrushProperty = DependencyProperty.Register("BackgroundBrushBinding", typeof(Brush), typeof(KPIElement), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty ForegroundBrushProperty = DependencyProperty.Register("ForegroundBrushBinding", typeof(Brush), typeof(KPIElement), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Per-recording state keyed by recording id in m_participantsDataSets; IsActive decides
        /// whether it enters the statistics, and FirstEntry is rewritten on every recomputation.
        /// </summary>
        private class DataSet {
            public int RecordingID;
            public bool IsActive;
            public List<DataPoint> Data;
            public List<Fixation> Fixations;
            public TimeSpan FirstEntry;
        }

        private Dictionary<int, DataSet> m_participantsDataSets;
        /// <summary>
        /// Inclusive time window applied to sample times; it starts as the full range from zero to
        /// TimeSpan.MaxValue.
        /// </summary>
        private TimeSpan m_timeSpanStart;
        private TimeSpan m_timeSpanStop;
        /// <summary>
        /// AOI rectangle as origin plus width and height; it keeps its default value until
        /// AddAOIPosition is called.
        /// </summary>
        private Rect2d m_positionOfAOI;

        public string AOIName
        {
            get => (string)GetValue(AOINameProperty);
            set => SetValue(AOINameProperty, value);
        }

        public string DwellTimeStatistic
        {
            get => (string)GetValue(DwellTimeStatisticProperty);
            set => SetValue(DwellTimeStatisticProperty, value);
        }

        public string EntryTimeStatistic
        {
            get => (string)GetValue(EntryTimeStatisticProperty);
            set => SetValue(EntryTimeStatisticProperty, value);
        }

        public string HitCountStatistic
        {
            get => (string)GetValue(HitCountStatisticProperty);
            set => SetValue(HitCountStatisticProperty, value);
        }

        public string HitRatioStatistic
        {
            get => (string)GetValue(HitRatioStatisticProperty);
            set => SetValue(HitRatioStatisticProperty, value);
        }

        public string AverageFixationAverageStatistic
        {
            get => (string)GetValue(AverageFixationAverageStatisticProperty);
            set => SetValue(AverageFixationAverageStatisticProperty, value);
        }

        public string FirstFixationDurationStatistic
        {
            get => (string)GetValue(FirstFixationDurationStatisticProperty);
            set => SetValue(FirstFixationDurationStatisticProperty, value);
        }

        public string FixationCountStatistic
        {
            get => (string)GetValue(FixationCountStatisticProperty);
            set => SetValue(FixationCountStatisticProperty, value);
        }

        public Brush BackgroundBrush
        {
            get => (Brush)GetValue(BackgroundBrushProperty);
            set => SetValue(BackgroundBrushProperty, value);
        }

        public Brush ForegroundBrush
        {
            get => (Brush)GetValue(ForegroundBrushProperty);
            set => SetValue(ForegroundBrushProperty, value);
        }

        public KPIElement() {
            InitializeComponent();

            m_participantsDataSets = new Dictionary<int, DataSet>();
            m_timeSpanStart = TimeSpan.Zero;
            m_timeSpanStop = TimeSpan.MaxValue;
        }

        /// <summary>
        /// Strict comparisons exclude the border: with x = 100 and w = 50, points at x 100 or 150
        /// are outside and one at 120 is inside.
        /// </summary>
        private bool isContained(Point2d pt) {
            return pt.x > m_positionOfAOI.x               &&
                   pt.y > m_positionOfAOI.y               &&
                   pt.x < m_positionOfAOI.x + m_positionOfAOI.w &&
                   pt.y < m_positionOfAOI.y + m_positionOfAOI.h;
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException if a data set with the same recording id already
        /// exists. New data sets start active, and the time window is widened back to everything
        /// without recomputing.
        /// </summary>
        public void AddDataSet(
            int recordingID,
            List<DataPoint> data,
            List<Fixation> fixations
        ) {
            var dataSet = new DataSet()
            {
                RecordingID = recordingID,
                IsActive = true,
                Data = data,
                Fixations = fixations
            };

            m_participantsDataSets.Add(recordingID, dataSet);
            m_timeSpanStart = TimeSpan.Zero;
            m_timeSpanStop = TimeSpan.MaxValue;
        }

        public void AddAOIPosition(Rect2d position) {
            m_positionOfAOI = position;
        }

        /// <summary>
        /// Shows statistics from the stimulus start up to the given time.
        /// </summary>
        public override void setTime(TimeSpan timespan) {
            setTimeInterval(TimeSpan.Zero, timespan);
        }

        public override void setTimeInterval(TimeSpan timeSpanStart, TimeSpan timeSpanStop) {
            m_timeSpanStart = timeSpanStart;
            m_timeSpanStop = timeSpanStop;
            updateVisual();
        }

        /// <summary>
        /// The recording must have been added before; statistics are recomputed only when the
        /// selection state actually changes.
        /// </summary>
        public override void selectRecording(Recording recording, bool selected) {
            Assert.assert(m_participantsDataSets.ContainsKey(recording.id), "dataset.contains( Recordings ID )");
            var set = m_participantsDataSets[recording.id];
            if (set.IsActive != selected) {
                set.IsActive = selected;
                updateVisual();
            }
        }

        /// <summary>
        /// Each active participant is counted once, and an entry only for its first sample inside
        /// the AOI, so the hit count never exceeds the number of active participants and the hit
        /// ratio stays within 0 to 100 %.
        /// </summary>
        private void processActiveRecordings() {
            int totalEntrys = 0;
            int participants = 0;

            // Entry Data
            var globalEntrySum = TimeSpan.Zero;
            TimeSpan? firstGlobalEntry = null;
            TimeSpan globalDwellTime = TimeSpan.Zero;

            foreach (DataSet data in m_participantsDataSets.Values) {
                if (!data.IsActive) continue;
                participants += 1;

                // FirstEntry stays zero for a participant whose samples never fall inside the AOI
                // in the window.
                data.FirstEntry = TimeSpan.Zero;
                bool hasEntered = false;

                TimeSpan? lastNotContainedTime = null;
                TimeSpan? currentEntryTime = null;
                TimeSpan? beforeEntryTime = null;

                foreach (DataPoint point in data.Data) {
                    // Both bounds are inclusive; samples outside the window are skipped without
                    // touching the visit state.
                    if (point.timeMilliSec < m_timeSpanStart) continue;
                    if (point.timeMilliSec > m_timeSpanStop) continue;

                    // First entry of the participant
                    if (isContained(point.position)) {
                        if (!hasEntered) {
                            hasEntered = true;
                            totalEntrys += 1;
                            globalEntrySum += point.timeMilliSec;
                            data.FirstEntry = point.timeMilliSec;
                        }

                        // beforeEntryTime marks the start of the current visit and is set only by
                        // the first inside sample after the visit state was cleared.
                        if (!beforeEntryTime.HasValue) {
                            beforeEntryTime = point.timeMilliSec;
                            if (!firstGlobalEntry.HasValue)
                                firstGlobalEntry = point.timeMilliSec;
                        }
                    }
                    // First time leaving again
                    else if (beforeEntryTime.HasValue && !lastNotContainedTime.HasValue) {
                        // Only the first outside sample after an entry ends the visit.
                        lastNotContainedTime = point.timeMilliSec;
                    }

                    // Calculate dwell time, if lastEntry and lastNotContained are set
                    if (beforeEntryTime.HasValue && lastNotContainedTime.HasValue) {
                        // A visit lasts from its first inside sample to the first outside sample
                        // after it: inside samples at 10 and 20 ms followed by an outside one at
                        // 30 ms add 20 ms. Clearing both markers lets a later return start a new
                        // visit, so the visits of all participants add up in globalDwellTime.
                        globalDwellTime += (TimeSpan)(lastNotContainedTime - beforeEntryTime);
                        beforeEntryTime = null;
                        lastNotContainedTime = null;
                    }

                    // Holds the time of the last sample in the window, used below to close a visit
                    // that is still open.
                    currentEntryTime = point.timeMilliSec;
                }

                // Case if the last reading of the participants was on the AOI (and eternal dwell time)
                if (beforeEntryTime.HasValue && !lastNotContainedTime.HasValue) {
                    // A visit still open at the last sample ends at that sample, so entering at 40
                    // ms with the last sample at 90 ms adds 50 ms.
                    globalDwellTime += (TimeSpan)(currentEntryTime - beforeEntryTime);
                }
            }

            // Calculate global entry time
            double entryTime = totalEntrys > 0 ? globalEntrySum.TotalMilliseconds / totalEntrys : 0;
            // Entry time is the mean of first-entry times over participants who entered, 0 when
            // none did; entries at 200 and 400 ms give 300 ms. The format rounds to whole
            // milliseconds.
            EntryTimeStatistic = string.Format("{0:0} ms", entryTime);
            DwellTimeStatistic = string.Format("{0:0} ms", globalDwellTime.TotalMilliseconds);
            HitCountStatistic = string.Format("{0}", totalEntrys);

            // Hit ratio is the share of active participants with an entry, so 2 of 4 gives 50 %;
            // with no active participant it shows 0 %.
            double hits = participants > 0 ? 100.0 * Convert.ToDouble(totalEntrys) / participants : 0;
            HitRatioStatistic = string.Format("{0:0} %", hits);

        }

        /// <summary>
        /// The only recomputation path used by the time and selection setters.
        /// </summary>
        private void updateVisual() {
            processActiveRecordings();
        }

        /// <summary>
        /// Sets the size directly and applies the scale as a layout transform, whereas setWidth and
        /// setHeight multiply the size by the factor instead.
        /// </summary>
        public override void setScale(double newWidth, double newHeight, double scaleX, double scaleY) {
            Width = newWidth;
            Height = newHeight;
            LayoutTransform = new ScaleTransform(scaleX, scaleY);
        }

        public override void setWidth(double newWidth, double scaleX) {
            Width = newWidth * scaleX;
        }

        public override void setHeight(double newHeight, double scaleY) {
            Height = newHeight * scaleY;
        }

        /// <summary>
        /// The element reports itself as disabled, and enable and disable do nothing.
        /// </summary>
        public override bool isEnabled => false;

        public override void enable() { }
        public override void disable() { }
    }
}
