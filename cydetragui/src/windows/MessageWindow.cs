/*
 * Shows a borderless dialog that the user can drag, with a wrapped message, an optional icon and
 * OK/Cancel buttons, set up before ShowDialog is called. OK, Cancel, Escape and the caption's
 * close button all end it. OK and Cancel pass through confirm or cancel, which store Result before
 * setting DialogResult and closing. ShowDialog returns true only for OK, and Result separates
 * Cancel from a caption close. When the window loads it focuses OK, so Enter confirms at once
 * through the button's IsDefault setting.
 */
using System.Windows;
using System.Windows.Input;

namespace cydetra.gui.windows
{
    public partial class MessageWindow : Window
    {
        //  MEMBER

        public ReturnValue Result;

        //  PROPERTY

        public static readonly DependencyProperty WindowTitleProperty =
            DependencyProperty.Register("WindowTitle", typeof(string), typeof(MessageWindow), new FrameworkPropertyMetadata(null));

        public string WindowTitle
        {
            // The XAML binds the window's Title to this property.
            get => (string)GetValue(WindowTitleProperty);
            set => SetValue(WindowTitleProperty, value);
        }

        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register("MessageBinding", typeof(string), typeof(MessageWindow), new FrameworkPropertyMetadata(null));

        public string Message
        {
            // The XAML text block binds to Message and wraps long text within the window's content
            // width.
            get => (string)GetValue(MessageProperty);
            set => SetValue(MessageProperty, value);
        }
    
        public AssetValue MessageIcon
        {
            set
            {

                // Unknown values hit default and leave the label's glyph and visibility unchanged.
                switch (value)
                {
                    case AssetValue.None:
                        // Collapsing and emptying the label lets the message start at the left
                        // edge.
                        AssetLabel.Visibility = Visibility.Collapsed;
                        AssetLabel.Content = "";
                        break;
                    case AssetValue.Information:
                        AssetLabel.Visibility = Visibility.Visible;
                        AssetLabel.Content = "\uE946";
                        break;
                    case AssetValue.Error:
                        AssetLabel.Visibility = Visibility.Visible;
                        AssetLabel.Content = "\uE783";
                        break;
                    default:
                        break;
                }
            }
        }

        public bool CancelButtonVisible
        {
            get => CancelButton.Visibility == Visibility.Visible;
            set
            {
                if (value)
                {
                    CancelButton.Visibility = Visibility.Visible;
                }
                else
                {
                    CancelButton.Visibility = Visibility.Collapsed;
                }
            }
        }

        //  CONSTRUCTOR

        public MessageWindow()
        {
            InitializeComponent();
            // Without this subscription the caption's close button would not set Result or end the
            // dialog.
            CaptionControl.OnCloseEvent += onCaptionControlCloseClick;
        }

        //  METHOD

        private void onCaptionControlCloseClick(object sender, System.EventArgs e)
        {
            Result = ReturnValue.Close;
            // DialogResult can be set only when the window was opened with ShowDialog.
            this.DialogResult = false;
            this.Close();
        }

        //  EVENT METHOD

        private void onMessageWindowMouseDownEvent(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left) this.DragMove();
        }

        private void onOKButtonClickedEvent(object sender, RoutedEventArgs e)
        {
            confirm();
        }

        private void onCancelButtonClickedEvent(object sender, RoutedEventArgs e)
        {
            cancel();
        }

        private void onLoaded(object sender, RoutedEventArgs e)
        {
            // Focus moves to OK only when the button can take it, so keys act on the dialog as
            // soon as it appears.
            if (OKButton.Focusable) OKButton.Focus();
        }

        private void onKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Escape takes the cancel path even while the Cancel button is hidden through
            // CancelButtonVisible.
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                cancel();
            }
        }
        /// <summary>
        /// confirm and cancel are shared by the button and key handlers, so every exit sets Result
        /// before DialogResult.
        /// </summary>
        private void confirm()
        {
            Result = ReturnValue.Ok;
            this.DialogResult = true;
            this.Close();
        }

        private void cancel()
        {
            Result = ReturnValue.Cancel;
            this.DialogResult = false;
            this.Close();
        }

        public enum ReturnValue
        {
            Ok = 0,
            Cancel = 1,
            Close = 2
        }

        public enum AssetValue
        {
            None = 0,
            Information = 1,
            Error = 2
        }
    }
}
