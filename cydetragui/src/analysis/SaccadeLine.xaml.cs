/*
 * Draws a straight line from one fixation circle's position to another's and holds a brush in a
 * dependency property so the colour can be bound.
 */
using System.Windows;
using System.Windows.Controls;

namespace cydetra.gui.analysis
{
    /// <summary>
    /// Interaction logic for SaccadeLine.xaml
    /// </summary>
    public partial class SaccadeLine : UserControl
    {
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register("ColorBinding", typeof(System.Windows.Media.Brush), typeof(SaccadeLine), new FrameworkPropertyMetadata());

        public System.Windows.Media.Brush Color
        {
            get => (System.Windows.Media.Brush)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }
        public SaccadeLine()
        {
            InitializeComponent();
        }
        
        // Saccade Line specific constructor
        public SaccadeLine(FixationCircle from, FixationCircle to)
        {
            // The endpoints are copied once from each circle's PositionX and PositionY, so moving
            // a circle afterwards leaves this line where it was.
            InitializeComponent();
            line.X1 = from.PositionX;
            line.X2 = to.PositionX;
            line.Y1 = from.PositionY;
            line.Y2 = to.PositionY;
        }
    }
}
