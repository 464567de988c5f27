/*
 * Draws a filled, outlined rectangle with a caption text box on top; its colours and caption come
 * from the dependency properties below through bindings in the XAML. Outside code calls enable to
 * open the caption for in-place editing and disable to close it again. While the caption is
 * editable, every keystroke is copied to the parent's name and to its stimulus content's name.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace cydetra.gui.design
{
    /// <summary>
    /// Interaction logic for RectangleElement.xaml
    /// </summary>
    public partial class RectangleElement : stimulus.BaseContentElement
    {
        public Brush ForegroundBrush
        {
            get { return (Brush)GetValue(ForegroundBrushProperty); }
            set { SetValue(ForegroundBrushProperty, value); }
        }

        /// <summary>
        /// Text colour of the caption; the XAML binds the text box Foreground to it, and enable
        /// reuses that colour for the caret.
        /// </summary>
        public static readonly DependencyProperty ForegroundBrushProperty =
        DependencyProperty.Register("ForegroundBrush", typeof(Brush), typeof(RectangleElement), new FrameworkPropertyMetadata(Brushes.Black));

        public Brush BackgroundBrush
        {
            get { return (Brush)GetValue(BackgroundBrushProperty); }
            set { SetValue(BackgroundBrushProperty, value); }
        }

        public static readonly DependencyProperty BackgroundBrushProperty =
        DependencyProperty.Register("BackgroundBrush", typeof(Brush), typeof(RectangleElement), new FrameworkPropertyMetadata(Brushes.PaleTurquoise));

        public Brush BorderStrokeBrush
        {
            get { return (Brush)GetValue(BorderStrokeBrushProperty); }
            set { SetValue(BorderStrokeBrushProperty, value); }
        }

        public static readonly DependencyProperty BorderStrokeBrushProperty =
        DependencyProperty.Register("BorderStrokeBrush", typeof(Brush), typeof(RectangleElement), new FrameworkPropertyMetadata(Brushes.DarkTurquoise));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Caption shown in the text box, "[Rectangle]" by default; it binds two-way by default,
        /// and the XAML pushes each keystroke back here.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register(
                "Text",
                typeof(string),
                typeof(RectangleElement),
                new FrameworkPropertyMetadata("[Rectangle]", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault)
            );

        /// <summary>
        /// Reports editing state from the read-only flag; the XAML starts the box read-only, so a
        /// new element reads as not enabled until enable runs.
        /// </summary>
        public override bool isEnabled => !textBox.IsReadOnly;


        /// <summary>
        /// When false, enable and disable do nothing, so the caption keeps its read-only state from
        /// the XAML.
        /// </summary>
        public bool isInteractive = true;


        public RectangleElement()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Closes editing: the box becomes read-only, its style returns to the plain one and its
        /// gray editing background is cleared, and the parent's Z index is reset.
        /// </summary>
        public override void disable()
        {
            if (isInteractive)
            {            
                textBox.IsEnabled = false;
                textBox.IsReadOnly = true;

                textBox.Background = Brushes.Transparent;

                textBox.Style = System.Windows.Application.Current.FindResource("AoiTextBoxStyle") as Style;
                this.parent.resetZIndexInPanel();
            }
        }

        public override void enable()
        {
            if (isInteractive)
            {            
                // Lifts the parent to the top Z order in its panel so other elements cannot cover
                // the box while it is being edited; disable undoes this.
                this.parent.setZIndexInPanel(int.MaxValue);

                textBox.Style = System.Windows.Application.Current.FindResource("AoiTextBoxStyleEditable") as Style;

                textBox.IsEnabled = true;
                textBox.IsReadOnly = false;

                // Makes the caret match the caption colour.
                textBox.CaretBrush = textBox.Foreground;

                textBox.Background = Brushes.Gray;

                textBox.SelectionOpacity = 0.2;

                // Focus first so keyboard input lands here, then put the caret after the last
                // character so typing adds to the existing caption.
                textBox.Focus();
                textBox.CaretIndex = textBox.Text.Length;
            }
        }

        /// <summary>
        /// Sets the layout size and replaces any earlier scale transform with a new one built from
        /// scaleX and scaleY.
        /// </summary>
        public override void setScale(double newWidth, double newHeight, double scaleX, double scaleY)
        {                              
            this.Width = newWidth;
            this.Height = newHeight;                     
            this.LayoutTransform = new ScaleTransform(scaleX, scaleY);
        }

        /// <summary>
        /// Changes only the width; the scale argument is not used, so the current LayoutTransform
        /// stays as it is.
        /// </summary>
        public override void setWidth(double newWidth, double scaleX)
        {
            this.Width = newWidth;
        }

        public override void setHeight(double newHeight, double scaleY)
        {
            this.Height = newHeight;
        }


        /// <summary>
        /// Runs on each text change; without a parent the change stays only in Text.
        /// </summary>
        protected void onTextChanged(object sender, TextChangedEventArgs e)
        {
            if(this.parent != null)
            {
                parent.stimulusContent.name = this.textBox.Text;
                parent.name = this.textBox.Text;
            }
        }
    }
}
