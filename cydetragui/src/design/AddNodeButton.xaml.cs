/*
 * Defines a button that carries three string values, for an asset, a text and a tooltip. Each
 * value is held in a dependency property and exposed through a wrapper property that only forwards
 * to GetValue and SetValue.
 */
using System.Windows;
using System.Windows.Controls;

namespace cydetra.gui.design {
    /// <summary>
    /// Lógica interna para AddNodeButton.xaml
    /// </summary>
    public partial class AddNodeButton : Button
    {
        /// <summary>
        /// Registered as AssetContentValue rather than under the wrapper name Asset. Like the other
        /// two properties, it defaults to null.
        /// </summary>
        public static readonly DependencyProperty AssetContentProperty =
            DependencyProperty.Register("AssetContentValue", typeof(string), typeof(AddNodeButton),
            new FrameworkPropertyMetadata(
                default(string)
            ));

        public static readonly DependencyProperty NameContentProperty =
            DependencyProperty.Register("ContentValue", typeof(string), typeof(AddNodeButton),
            new FrameworkPropertyMetadata(
                default(string)
            ));

        /// <summary>
        /// Registered for this class under the name ToolTip and typed as string, while its wrapper
        /// is named ToolTipValue.
        /// </summary>
        public static readonly DependencyProperty ToolTipProperty =
            DependencyProperty.Register("ToolTip", typeof(string), typeof(AddNodeButton),
            new FrameworkPropertyMetadata(
                default(string)
            ));
            
        public string Asset {
            get { return (string)GetValue(AssetContentProperty); }
            set {
                SetValue(AssetContentProperty, value);
            }
        }

        public string Text
        {
            get { return (string)GetValue(NameContentProperty); }
            set { SetValue(NameContentProperty, value); }
        }

        public string ToolTipValue
        {
            get { return (string)GetValue(ToolTipProperty); }
            set { SetValue(ToolTipProperty, value); }
        }
        /// <summary>
        /// Loads the associated markup.
        /// </summary>
        public AddNodeButton()
        {
            InitializeComponent();
        }
    }
}
