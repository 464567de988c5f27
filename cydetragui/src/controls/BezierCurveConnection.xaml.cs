/*
 * Draws one curved line between (X1, Y1) and (X2, Y2) into the Path declared in the markup. Each
 * coordinate setter stores its value and recomputes the geometry right away, so the four values
 * can be set in any order. The curve appears once all four are nonzero.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace cydetra.gui.controls
{
    /// <summary>
    /// Interaction logic for BezierCurveConnection.xaml
    /// </summary>
    public partial class BezierCurveConnection : UserControl
    {
        private double _x1 = 0;
        private double _x2 = 0;
        private double _y1 = 0;
        private double _y2 = 0;

        public double X1
        {
            set { _x1 = value; update(); }
            get { return _x1; }
        }
        public double X2
        {
            set { _x2 = value; update(); }

            get { return _x2; }
        }
        public double Y1
        {
            set { _y1 = value; update(); }

            get { return _y1; }
        }
        public double Y2
        {
            set { _y2 = value; update(); }

            get { return _y2; }
        }

        public BezierCurveConnection()
        {
            InitializeComponent();
        }

        public BezierCurveConnection clone()
        {
            // Going through the setters means the copy builds its own geometry from the four
            // coordinates.
            return new BezierCurveConnection() { X1 = _x1, X2 = _x2, Y1 = _y1, Y2 = _y2 };
        }

        private void update()
        {
            // A coordinate of exactly 0 leaves the previous geometry in place.
            if(_x1!= 0 && _x2 != 0 && _y1 != 0 && _y2 != 0)
            {
                double controlsOffset = Math.Abs(X2 - X1);
                double minOffset = 40;

                // The horizontal control distance is at least 40, and past 100 it grows a third as
                // fast: X1=50, X2=400 gives 350, reduced to 100+250/3≈183.3; X1=100, X2=120 gives
                // 40.
                double distanceToUse = Math.Max(controlsOffset, minOffset);
                if (distanceToUse >= 100)
                {
                    distanceToUse = 100 + (distanceToUse - 100) / 3;
                }

                // create the control points
                List<Point> controlPoints = new List<Point>();
                // The control points stay level with their endpoints, so the curve leaves the
                // start rightward and enters the end from the left.
                controlPoints.Add(new Point(X1 + distanceToUse, Y1));
                controlPoints.Add(new Point(X2 - distanceToUse, Y2));

                List<Point> allPoints = new List<Point>();
                allPoints.Add(new Point(X1, Y1));
                allPoints.Add(new Point(X2, Y2));

                Path.Data = core.util.BezierCurveUtil.ComputePathGeometry(allPoints, controlPoints, 0.9);
            }
        }
    }
}
