/*
 * Draws one recording's scan path on a canvas as fixation circles joined by saccade lines, and
 * shows only the part that falls in a time window. AddFixation appends circles in call order and
 * links each new circle to the previous one, so the path follows the order in which fixations are
 * added. setTime and setTimeInterval store the window and, while the recording is selected, run
 * updateVisual. updateVisual shows finished fixations at full size, grows the one in progress, and
 * shows a line only when both of its ends are visible. Deselecting through selectRecording hides
 * the whole control.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using cydetra.gui.stimulus;
using core.project;
using core.util;
using core.vecmath;

namespace cydetra.gui.analysis
{
    public partial class FixationScanPathAnalysisControl : BaseContentElement
    {
        /// <summary>
        /// Input for AddFixation. TimeMilliSec is the fixation start that is compared against the
        /// time window, Size is the circle diameter in pixels, and X and Y are its center on the
        /// canvas.
        /// </summary>
        public class DataPoint
        {
            public TimeSpan TimeMilliSec;
            public TimeSpan DurationMilliSec;
            public double Size;
            public double X;
            public double Y;
            public System.Windows.Media.Brush Color;
        }

        private List<analysis.FixationCircle> m_fixationList;
        /// <summary>
        /// Runs parallel to m_fixationList, shifted by one: m_saccadeList[i] joins fixation i and
        /// fixation i + 1, so it holds one entry fewer. updateVisual relies on this indexing.
        /// </summary>
        private List<analysis.SaccadeLine> m_saccadeList;

        private bool m_isActive;
        private TimeSpan m_timeSpanStart;
        private TimeSpan m_timeSpanStop;

        public FixationScanPathAnalysisControl()
        {

            InitializeComponent();

            m_fixationList = new List<analysis.FixationCircle>();
            m_saccadeList = new List<analysis.SaccadeLine>();
            m_isActive = true;
            m_timeSpanStart = TimeSpan.Zero;
            m_timeSpanStop = TimeSpan.MaxValue;
        }

        public void AddFixation(FixationScanPathAnalysisControl.DataPoint data)
        {

            var fixationCircle = new analysis.FixationCircle()
            {
                StartTime =  data.TimeMilliSec,
                PositionX = data.X,
                PositionY = data.Y,
                Duration = data.DurationMilliSec,
                Diameter = data.Size,
                Width = data.Size,
                Height = data.Size,
                Visibility = System.Windows.Visibility.Visible,
                Color = data.Color
            };
            this.canvas.Children.Add(fixationCircle);
            // Offsetting by half the size puts the circle's center at X, Y; for example, Size 108
            // at (500, 300) puts the top-left corner at (446, 246).
            Canvas.SetLeft(fixationCircle, data.X - (data.Size / 2));
            Canvas.SetTop(fixationCircle, data.Y - (data.Size / 2));

            if (m_fixationList.Count > 0)
            {
                var previousFixationCircle = m_fixationList.Last();
                var saccadeLine = new analysis.SaccadeLine(fixationCircle, previousFixationCircle)
                {
                    Color = data.Color
                };

                this.canvas.Children.Add(saccadeLine);
                Canvas.SetLeft(saccadeLine, 0);
                Canvas.SetTop(saccadeLine, 0);
                m_saccadeList.Add(saccadeLine);
            }
            m_fixationList.Add(fixationCircle);
        }

        public override void selectRecording(Recording recording, bool selected)
        {

            // Reacts only to its own recording, and only when the selection state changes. When
            // deselected, updateVisual also hides every circle and line.
            if (ID == recording.id && m_isActive != selected)
            {
                m_isActive = selected;
                this.Visibility = selected ? Visibility.Visible : Visibility.Hidden;
                updateVisual();
            }
        }

        public override void setTime(TimeSpan timespan)
        {
            // A single time means a window that runs from zero up to that time.
            setTimeInterval(new TimeSpan(), timespan);
        }

        public override void setTimeInterval(TimeSpan timespanStart, TimeSpan timespanStop)
        {
            m_timeSpanStart = timespanStart;
            m_timeSpanStop = timespanStop;


            // While deselected, the window is only stored; it is applied on the next selection
            // through selectRecording.
            if (m_isActive)
            {
                updateVisual();
            }
        }

        private void updateVisual()
        {

            for (int idx = 0; idx < m_fixationList.Count; idx++)
            {
                var fixation = m_fixationList[idx];

                // Fixations that start after the window start and end before its stop are shown at
                // full diameter. All others are hidden here and may be shown again by the next
                // test.
                if (m_isActive &&
                    m_timeSpanStart < fixation.StartTime &&
                    fixation.StartTime + fixation.Duration < m_timeSpanStop)
                {
                    fixation.Visibility = Visibility.Visible;
                    fixation.Width = fixation.Diameter;
                    fixation.Height = fixation.Diameter;
                    Canvas.SetLeft(fixation, fixation.PositionX - (fixation.Diameter / 2));
                    Canvas.SetTop(fixation, fixation.PositionY - (fixation.Diameter / 2));
                }
                else
                {
                    fixation.Visibility = Visibility.Hidden;
                }

                // A fixation still running at the stop time is shown scaled by the fraction
                // already elapsed. For example, StartTime 2 s, Duration 1 s and stop 2.5 s give
                // 0.5, so a 100 px circle is drawn 50 px wide and stays centered on its position.
                if (m_isActive &&
                    m_timeSpanStart < fixation.StartTime &&
                    fixation.StartTime < m_timeSpanStop &&
                    fixation.StartTime + fixation.Duration > m_timeSpanStop)
                {
                    fixation.Visibility = Visibility.Visible;
                    var scaleFactor = (m_timeSpanStop - fixation.StartTime) / fixation.Duration;

                    fixation.Width = fixation.Diameter * scaleFactor;
                    fixation.Height = fixation.Diameter * scaleFactor;

                    Canvas.SetLeft(fixation, fixation.PositionX - ((fixation.Diameter * scaleFactor) / 2));
                    Canvas.SetTop(fixation, fixation.PositionY - ((fixation.Diameter * scaleFactor) / 2));
                }

                // Both fixations' visibility is final at this point, because the previous fixation
                // was handled in the prior iteration.
                if (idx != 0)
                {
                    if (m_fixationList[idx - 1].Visibility == Visibility.Visible &&
                        m_fixationList[idx].Visibility == Visibility.Visible)
                    {
                        m_saccadeList[idx - 1].Visibility = Visibility.Visible;
                    }
                    else
                    {
                        m_saccadeList[idx - 1].Visibility = Visibility.Hidden;
                    }
                }
            }


            InvalidateVisual();
        }

        // -- BaseContentElement ---------------------------------------------------------

        public override void setScale(double newWidth, double newHeight, double scaleX, double scaleY)
        {
            // Sets the layout size and applies the scale as a layout transform, so the scaled size
            // takes part in layout.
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

        public override bool isEnabled => false;
        public override void enable()
        {
        }

        public override void disable()
        {
        }
    }
}
