/*
 * Keeps a sliding window of timestamped samples for each recording, downsamples each window to a
 * bounded point count and draws the slice inside a chosen time span as a polyline stretched across
 * the control's width. Samples arrive through addDataPoint, which trims each recording by count
 * and by time. preprocessData must run before anything is drawn, because it builds the downsampled
 * list that selectRecording and setTimeInterval read. Both of those end in updateChart, which
 * turns the span into indices through getIndex and adds one point per value through
 * normalizePoint. Vertical scaling uses minimum and maximum values shared across every recording
 * processed so far.
 */
using core.project;
using core.util;
using cydetra.gui.stimulus;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace cydetra.gui.analysis
{
    /// <summary>
    /// Interaction logic for ChartControl.xaml
    /// </summary>
    public partial class ChartControl : BaseContentElement
    {
        /// <summary>
        /// Brush for the chart, held in the dependency property store with a null default.
        /// </summary>
        public static readonly DependencyProperty ColorProperty =
        DependencyProperty.Register("ColorBinding", typeof(Brush),
        typeof(ChartControl), new FrameworkPropertyMetadata(null));
        public Brush Color
        {
            get { return (Brush)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }
        
        /// <summary>
        /// Caption text, held in the dependency property store with a null default.
        /// </summary>
        public static readonly DependencyProperty LabelProperty =
            DependencyProperty.Register("LabelBinding", typeof(string),
            typeof(ChartControl), new FrameworkPropertyMetadata(null));
        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        //lenght, ie. maximal timespan of the rawData
        private TimeSpan _stimulusLength;
        /// <summary>
        /// Time length of one stimulus: it bounds how much time a recording's window may span, and
        /// getIndex divides by it, so setTimeInterval returns without drawing while it is zero or
        /// negative.
        /// </summary>
        public TimeSpan stimulusLength
        {
            get { return _stimulusLength; }
            set { _stimulusLength = value; }
        }

        /// <summary>
        /// Per-recording storage: the raw sample window plus the downsampled copy that
        /// preprocessData rebuilds from it.
        /// </summary>
        public class ChartData {
            public List<DataPoint> rawData; //consists of data between critera interval [current timestamp - stimulusLength, current timestamp]
            public List<double> downsamplesData; // downsampled rawData

            public ChartData()
            {
                this.rawData = new List<DataPoint>();
                this.downsamplesData = new List<double>();
            }
        }

        //number of data points used in 1 stimulusLength
        public int maxDataPoints = int.MaxValue;
        /// <summary>
        /// Upper bound on the number of drawn values: windows longer than this go through
        /// ProcessingUtil.downsample and shorter ones are copied unchanged. maxDataPoints instead
        /// caps the stored raw samples, and its int.MaxValue default leaves that count uncapped.
        /// </summary>
        public int downsampledDataPoints = 2000; //downsampeld data points for interactive responsivness
        /// <summary>
        /// Pixel height that values are scaled into; at zero or below, normalizePoint uses the raw
        /// value as y.
        /// </summary>
        public double targetHeight = 0.0;

        //memoize min and max values (important for downsampling if raw data set it too small)
        private double _maxValue = double.MinValue;
        /// <summary>
        /// Each extreme starts at the opposite end of the double range, so the first sample sets
        /// both. preprocessData only widens them, for any recording, and never resets them.
        /// </summary>
        private double _minValue = double.MaxValue;


        //data storage
        private TimeSpan _tsStart;
        /// <summary>
        /// _tsStart and _tsStop hold the span set by setTimeInterval, and getIndex turns them into
        /// indices.
        /// </summary>
        private TimeSpan _tsStop;

        /// <summary>
        /// Recordings keyed by name, created on the first sample that arrives for that name.
        /// </summary>
        private Dictionary<String, ChartData> _recordings;

        /// <summary>
        /// After preprocessData runs, these refer to the active recording's own lists, not to
        /// copies of them.
        /// </summary>
        private List<DataPoint> _rawDataList; //consists of data between critera interval [current timestamp - stimulusLength, current timestamp]
        private List<double> _downsampledSignal;
        /// <summary>
        /// Fixations added through AddFixationDataPoint, kept in one list for all recordings.
        /// </summary>
        private List<FixationDataPoint> _fixationDataList;
        /// <summary>
        /// Name of the recording last passed to selectRecording.
        /// </summary>
        private String _recording;

        /// <summary>
        /// One sample: its time plus the single value x, which is the only value that gets charted.
        /// </summary>
        public class DataPoint
        {
            public TimeSpan timestamp;
            public double x;

            public DataPoint()
            {
            }
        }

        /// <summary>
        /// A fixation given by its start and end times and a position.
        /// </summary>
        public class FixationDataPoint
        {
            public TimeSpan tStart;
            public TimeSpan tEnd;
            public double x;
            public double y;
            public FixationDataPoint()
            {

            }
        }

        /// <summary>
        /// The lists start empty, so updateChart finds a zero-count signal and draws only the
        /// centre line until preprocessData has run.
        /// </summary>
        public ChartControl()
        {
            InitializeComponent();

            _rawDataList = new List<DataPoint>();
            _fixationDataList = new List<FixationDataPoint>();
            _downsampledSignal = new List<double>();
            _recordings = new Dictionary<string, ChartData>();
        }

        /**
         * Add a single data point for an individual recording
         */
        public void addDataPoint(DataPoint rawData, string name) {
            
            // A name seen for the first time gets a new, empty ChartData.
            if (!_recordings.ContainsKey(name))
            {
                ChartData recording= new ChartData();
                _recordings.Add(name, recording);
            }

            _recordings[name].rawData.Add(rawData);

            // Count cap: drops the oldest samples beyond maxDataPoints, so 5 over the cap removes
            // indices 0 to 4.
            if (_recordings[name].rawData.Count > maxDataPoints)
            {
                _recordings[name].rawData.RemoveRange(0, _recordings[name].rawData.Count - maxDataPoints);
            }


            // Time cap: when the newest sample is more than stimulusLength after the oldest, the
            // single oldest sample is dropped. With a 2 s length and samples at 0, 1 and 2 s,
            // adding one at 3 s gives a 3 s span, so the 0 s sample goes and 1 to 3 s remain.
            if (_recordings[name].rawData[_recordings[name].rawData.Count - 1].timestamp - _recordings[name].rawData[0].timestamp > stimulusLength)
            {
                _recordings[name].rawData.RemoveRange(0, 1);
            }
        }

        

        /// <summary>
        /// Rebuilds the downsampled data of every recording; the active signal ends up as the last
        /// recording enumerated.
        /// </summary>
        public void preprocessData()
        {
            foreach(KeyValuePair<string, ChartData> entry in _recordings)
            {
                preprocessData(entry.Key);
            }
        }

        public void preprocessData(string recording)
        {
            // Unknown names and empty windows leave the stored downsampled data and the active
            // signal untouched.
            if (!_recordings.ContainsKey(recording))
            {
                return;
            }

            if(_recordings[recording].rawData.Count == 0)
            {
                return;
            }

            List<double> inputSignal = new List<double>();
            foreach (DataPoint dataPoint in _recordings[recording].rawData)
            {
                // The extremes take in every raw sample before downsampling, so normalizePoint
                // scales against the full range of the raw data.
                _maxValue = dataPoint.x > _maxValue ? dataPoint.x : _maxValue;
                _minValue = dataPoint.x < _minValue ? dataPoint.x : _minValue;
                inputSignal.Add(dataPoint.x);
            }

            int targetSignalLength = Convert.ToInt32(downsampledDataPoints);
            // With downsampledDataPoints at 2000, a window of 5000 samples becomes a 2000-value
            // list, while one of 1500 is copied as it is.
            if (inputSignal.Count > targetSignalLength)
            {
                _recordings[recording].downsamplesData = ProcessingUtil.downsample(inputSignal, targetSignalLength);
            }
            else
            {
                _recordings[recording].downsamplesData = new List<double>(inputSignal);
            }

            // Makes this recording the active one without changing _recording and without
            // redrawing.
            _downsampledSignal = _recordings[recording].downsamplesData;
            _rawDataList = _recordings[recording].rawData;
        }

        public void AddFixationDataPoint(FixationDataPoint data)
        {
            _fixationDataList.Add(data);
        }

        /// <summary>
        /// Switches the chart to the named recording's downsampled data and redraws it with the
        /// current span; a deselected recording leaves the signal null, so only the centre line is drawn.
        /// </summary>
        public override void selectRecording(Recording recording, bool selected)
        {
            _recording = recording.name;
            polyline.Points.Clear();

            // A name with no stored data (another recording's chart) leaves the signal as it was;
            // the next setTimeInterval redraws it.
            if (!_recordings.ContainsKey(_recording))
            {
                return;
            }

            _downsampledSignal = selected ? _recordings[recording.name].downsamplesData : null;
            updateChart();
        }

        public override void pause(TimeSpan? timespan = null)
        {
        }

        public override void play(TimeSpan? timespan = null)
        {
        }

        /// <summary>
        /// Adds one plot point unless the value is double.MinValue. x spreads the index across the
        /// control: index 250 of 500 at Width 800 gives 400. With targetHeight above zero, y is
        /// min-max scaled: min -1, max 3, value 1 and targetHeight 100 give 50.
        /// </summary>
        private void normalizePoint(double data, int index, int width)
        {
            if (data != double.MinValue)
            {
                double x = ((double)index / (double)width) * this.Width;
                double y = data;
                if (targetHeight > 0)
                {
                    y = targetHeight - ((data - _minValue) / (_maxValue - _minValue)) * targetHeight;
                }

                polyline.Points.Add(new Point(x, y));
            }
        }

        /// <summary>
        /// Shows the span that runs from zero to the given time.
        /// </summary>
        public override void setTime(TimeSpan timespan)
        {
            setTimeInterval(new TimeSpan(), timespan);
        }

        /// <summary>
        /// A negative start becomes the first raw sample's time, and a stop of TimeSpan.MaxValue
        /// becomes the full stimulus length.
        /// </summary>
        public override void setTimeInterval(TimeSpan timespanStart, TimeSpan timespanStop)
        {
            if(stimulusLength <= TimeSpan.Zero)
            {
                return;
            }

            _tsStart = timespanStart < TimeSpan.Zero ? _rawDataList[0].timestamp : timespanStart ;
            _tsStop = timespanStop == TimeSpan.MaxValue ? _stimulusLength : timespanStop;
            updateChart();
        }

        /// <summary>
        /// Redraws the centre line at half height across the full width, then the signal slice
        /// between the span's indices; an empty slice leaves only the centre line.
        /// </summary>
        private void updateChart()
        {
            centerline.Points.Clear();
            centerline.Points.Add(new Point(0, this.Height / 2));
            centerline.Points.Add(new Point(this.Width, this.Height / 2));

            polyline.Points.Clear();
            if (_downsampledSignal == null || _downsampledSignal.Count == 0) {
                return;
            }

            Tuple<int, int> indexes = getIndex();
            if(indexes.Item1 == indexes.Item2)
            {
                return;
            }

            int indexA = indexes.Item1;
            int indexB = indexes.Item2;

            // i walks the slice while j restarts at zero, so any slice fills the whole width.
            for (int i = indexA, j = 0; i < indexB; i++, j++)
            {
                normalizePoint(_downsampledSignal[i], j, indexB - indexA);
            }
        }

        /// <summary>
        /// Maps each time to an index by its fraction of stimulusLength times the signal count,
        /// clamped to [0, Count]. With a 10 s length, 2000 values and a span of 2.5 to 5 s, this
        /// gives 500 and 1000, and updateChart draws values 500 to 999.
        /// </summary>
        private Tuple<int, int> getIndex()
        {
            //clamp
            int indexA = Math.Clamp(Convert.ToInt32(Math.Round((_tsStart / stimulusLength) * _downsampledSignal.Count)), 0, _downsampledSignal.Count);
            int indexB = Math.Clamp(Convert.ToInt32(Math.Round((_tsStop / stimulusLength) * _downsampledSignal.Count)), 0, _downsampledSignal.Count);

            return new Tuple<int, int>(indexA, indexB);
        }

        private void onFixationMouseEnter(object sender, MouseEventArgs e)
        {
        }

        private void onFixationMouseLeave(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Sets the layout size and adds a layout scale transform on top of it, whereas setWidth
        /// and setHeight multiply the scale into the size itself.
        /// </summary>
        public override void setScale(double newWidth, double newHeight, double scaleX, double scaleY)
        {
            this.Width = newWidth;
            this.Height = newHeight;
            this.LayoutTransform = new ScaleTransform(scaleX, scaleY);
        }

        public override void setWidth(double newWidth, double scaleX)
        {
            this.Width = newWidth * scaleX;
        }

        public override void setHeight(double newHeight, double scaleY)
        {
            this.Height = newHeight * scaleY;
        }

        public override bool isEnabled { get { return false; } }

        public override void enable()
        {
        }

        public override void disable()
        {
        }
    }
}
