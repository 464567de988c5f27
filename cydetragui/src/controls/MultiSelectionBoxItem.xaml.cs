/*
 * Stores a string in a dependency property and, when the delete button is clicked, raises
 * ItemDeleted with the control itself as sender so a subscriber can tell which item to remove;
 * setFont changes only the label's style.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace cydetra.gui.controls
{
    /// <summary>
    /// Interaction logic for MultiSelectionBoxItem.xaml
    /// </summary>
    public partial class MultiSelectionBoxItem : UserControl
    {
        public static readonly DependencyProperty ItemContentProperty =
            DependencyProperty.Register(
                "ContentBinding", typeof(string), typeof(MultiSelectionBoxItem), new FrameworkPropertyMetadata(null));

        // Add event for delete
        public event EventHandler ItemDeleted;

        public MultiSelectionBoxItem()
        {
            InitializeComponent();
        }

        public string ItemContent
        {
            get { return (string)GetValue(ItemContentProperty); }
            set { SetValue(ItemContentProperty, value); }
        }

        private void onDeleteItemClick(object sender, RoutedEventArgs e)
        {
            // With no subscriber the click does nothing; the routed click args are passed on as
            // plain EventArgs.
            ItemDeleted?.Invoke(this, e);
        }

        public void setFont(FontStyle style)
        {
            label.FontStyle = style;
        }
    }
}
