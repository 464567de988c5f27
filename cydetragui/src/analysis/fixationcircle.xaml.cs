/*
 * Describes one fixation marker for the analysis views: where it sits, what colour it has, when it
 * starts, how long it lasts and how large it is. Position and colour are dependency properties, so
 * their values live in the WPF property store and can be set through bindings or styles. Start
 * time, duration and diameter are plain auto-properties that callers assign directly. Nothing in
 * the class derives anything from these values.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace cydetra.gui.analysis
{
    /// <summary>
    /// Interaction logic for FixationCircle.xaml
    /// </summary>
    public partial class FixationCircle : UserControl
    {
        public static readonly DependencyProperty PositionXProperty =
        DependencyProperty.Register("PositionXBinding", typeof(double),
        typeof(FixationCircle), new FrameworkPropertyMetadata(null));
        public double PositionX
        {
            get { return (double)GetValue(PositionXProperty); }
            set { SetValue(PositionXProperty, value); }
        }

        public static readonly DependencyProperty PositionYProperty =
            DependencyProperty.Register("PositionYBinding", typeof(double),
            typeof(FixationCircle), new FrameworkPropertyMetadata(null));
        public double PositionY
        {
            get { return (double)GetValue(PositionYProperty); }
            set { SetValue(PositionYProperty, value); }
        }

        public static readonly DependencyProperty ColorProperty =
            DependencyProperty.Register("ColorBinding", typeof(Brush),
            typeof(FixationCircle), new FrameworkPropertyMetadata(null));
        public Brush Color
        {
            get { return (Brush)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        /// <summary>
        /// Duration and StartTime are stored independently; no end time is computed from them or
        /// checked against them.
        /// </summary>
        public TimeSpan Duration { get; set; }

        public TimeSpan StartTime { get; set; }

        public double Diameter { get; set; }

        public FixationCircle()
        {
            InitializeComponent();
        }
    }
}
