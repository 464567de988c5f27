using cydetra.gui.stimulus;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace cydetra.gui.analysis
{
    /// <summary>
    /// Interaction logic for RawScanPathAnalysisControl.xaml
    /// </summary>
    public partial class RawScanPathAnalysisControl : BaseContentElement
    {
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register("ColorBinding", typeof(Brush), typeof(RawScanPathAnalysisControl), new FrameworkPropertyMetadata(null));

        public Brush Color
        {
            get { return (Brush)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        public class DataPoint
        {
            public TimeSpan timeMilliSec;
            public double x;
            public double y;
        }

        private List<DataPoint> DataList;

        public RawScanPathAnalysisControl()
        {
            InitializeComponent();
            DataList = new List<DataPoint>();
        }

        public void AddDataPoint(DataPoint data)
        {
            DataList.Add(data);
        }

        public override void selectRecording(core.project.Recording recording, bool selected)
        {
           if (ID != recording.id)
           {
              return;     // this element does not belong to this recording!
           }

           Visibility newVisibility = ((selected == true) ? Visibility.Visible : Visibility.Collapsed);
           if (Visibility != newVisibility)
           {
                polyline.Visibility = newVisibility;
                Visibility = newVisibility;
                InvalidateVisual();
           }
        }

        // pause playback of content at current time
        public override void pause(TimeSpan? timespan = null)
        {
        }

        // play content
        public override void play(TimeSpan? timespan = null)
        {
        }

        // change current time
        public override void setTime(TimeSpan timespan)
        {
            setTimeInterval(new TimeSpan(), timespan);
        }

        /// <summary>
        /// change time, but only show stimulus objects  within the given interval defined by timespanStart and timespanStop.
        /// If this interval is empty no stimulus exist and the content will be empty
        /// </summary>
        /// <param name="timespanStart"></param>
        /// <param name="timespanStop"></param>
        public override void setTimeInterval(TimeSpan timespanStart, TimeSpan timespanStop)
        {
            polyline.Points.Clear();
            foreach (DataPoint point in DataList)
            {
                if (point.timeMilliSec < timespanStop && point.timeMilliSec > timespanStart && point.x != double.MinValue && point.y != double.MinValue)
                {
                    polyline.Points.Add(new Point(point.x, point.y));
                }
            }
        }

        // set or change screen size or new content
        public override void setScale(double newWidth, double newHeight, double scaleX, double scaleY)
        {
            Width = newWidth;
            Height = newHeight;
            LayoutTransform = new ScaleTransform(scaleX, scaleY);
        }

        public override void setWidth(double newWidth, double scaleX)
        {
            Width = newWidth * scaleX;
        }

        public override void setHeight(double newHeight, double scaleY)
        {
            Height = newHeight * scaleY;
        }

        public override bool isEnabled => false;
        public override void enable()
        {
        }
        public override void disable()
        {
        }
    }
}
