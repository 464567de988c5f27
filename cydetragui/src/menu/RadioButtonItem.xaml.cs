/*
 * Menu entry that puts a RadioButton in its own control template, showing ImageSource beside Text
 * and switching the picture to ImageSourceMouseEnter while the pointer is over it. GroupName and
 * IsChecked are bound into the inner RadioButton, IsChecked in both directions, so entries sharing
 * a group name uncheck one another and the property follows the user's choice. Each click on the
 * inner button is passed on through ButtonClicked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace cydetra.gui.menu
{
    /// <summary>
    /// Interaction logic for RadioButtonItem.xaml
    /// </summary>
    public partial class RadioButtonItem : UserControl
    {
        /// <summary>
        /// Entries with the same group name form one set in which checking one unchecks the others.
        /// </summary>
        public static readonly DependencyProperty GroupNameProperty =
            DependencyProperty.Register(
                "GroupName",
                typeof(string),
                typeof(RadioButtonItem),
                new FrameworkPropertyMetadata(null)
            );

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register(
                "Text",
                typeof(string),
                typeof(RadioButtonItem),
                new FrameworkPropertyMetadata(null)
            );

        public static readonly DependencyProperty AssetTextProperty =
            DependencyProperty.Register(
                "AssetText",
                typeof(string),
                typeof(RadioButtonItem),
                new FrameworkPropertyMetadata(null)
            );

        /// <summary>
        /// Bound two-way to the inner RadioButton, so setting it checks the button and a click
        /// writes the new state back here.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register(
                "IsChecked",
                typeof(bool),
                typeof(RadioButtonItem),
                new FrameworkPropertyMetadata(false)
            );

        /// <summary>
        /// Picture shown normally, next to the caption.
        /// </summary>
        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register(
                "ImageSource",
                typeof(ImageSource),
                typeof(RadioButtonItem),
                new FrameworkPropertyMetadata(null)
            );

        /// <summary>
        /// Replaces ImageSource only while the mouse is over the entry; if left null, the picture
        /// is blank during hover.
        /// </summary>
        public static readonly DependencyProperty ImageSourceMouseEnterProperty =
            DependencyProperty.Register(
                "ImageSourceMouseEnter",
                typeof(ImageSource),
                typeof(RadioButtonItem),
                new FrameworkPropertyMetadata(null)
            );





        /// <summary>
        /// Raised with the click's RoutedEventArgs; the sender is this entry, not the inner
        /// RadioButton.
        /// </summary>
        public event EventHandler<RoutedEventArgs> ButtonClicked;

        public RadioButtonItem()
        {
            InitializeComponent();
        }

        public string GroupName
        {
            get { return (string)GetValue(GroupNameProperty); }
            set { SetValue(GroupNameProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public string AssetText
        {
            get { return (string)GetValue(AssetTextProperty); }
            set { SetValue(AssetTextProperty, value); }
        }

        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        public ImageSource ImageSourceMouseEnter
        {
            get { return (ImageSource)GetValue(ImageSourceMouseEnterProperty); }
            set { SetValue(ImageSourceMouseEnterProperty, value); }
        }

        /// <summary>
        /// Wired to Click rather than Checked, so it fires on every click, including a click on an
        /// entry that is already checked.
        /// </summary>
        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            ButtonClicked?.Invoke(this, e);
        }

    }
}
