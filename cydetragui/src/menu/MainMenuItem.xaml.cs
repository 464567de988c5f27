/*
 * Entry of the main menu: a RadioButton of the one group "MainMenu", so checking one entry
 * unchecks the others, with its caption in Text. IsChecked is bound into the inner RadioButton in
 * both directions. Each click is passed on through ButtonClicked. overlayLabel shows a status
 * glyph over the entry's corner.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace cydetra.gui.menu
{
    public partial class MainMenuItem : UserControl
    {
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(MainMenuItem));

        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(bool), typeof(MainMenuItem),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Raised on every click of the entry; the sender is this entry.
        /// </summary>
        public event EventHandler<RoutedEventArgs> ButtonClicked;

        public MainMenuItem()
        {
            InitializeComponent();
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        private void onRadioButtonClick(object sender, RoutedEventArgs e)
        {
            ButtonClicked?.Invoke(this, e);
        }
    }
}
