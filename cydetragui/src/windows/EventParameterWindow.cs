/*
 * Shows a borderless dialog that the user can drag, and that the caller sets up through its title,
 * message, icon and Cancel-visibility properties before opening it with ShowDialog. The dialog can
 * end through OK, Cancel or the caption's close button. Each path records a ReturnValue in result,
 * then sets DialogResult and closes. ShowDialog therefore returns true only for OK, while result
 * still tells Cancel apart from Close. The icon and Cancel properties act on named XAML elements,
 * so they work only after the constructor's InitializeComponent has run.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using core.eventdetection;

namespace cydetra.gui.windows
{
    public partial class EventParameterWindow : Window
    {
        //  MEMBER

        public ReturnValue result;

        //  PROPERTY

        public string windowTitle
        {
            // The title is held by the caption control, not Window.Title, so reading it returns
            // whatever the caption currently shows.
            get => CaptionControl.ApplicationCaption;
            set => CaptionControl.ApplicationCaption = value;
        }

        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register("MessageBinding", typeof(string), typeof(EventParameterWindow), new FrameworkPropertyMetadata(null));

        public string message
        {
            get => (string)GetValue(MessageProperty);
            set => SetValue(MessageProperty, value);
        }

        public AssetValue messageIcon
        {
            set
            {
                // Any value outside the three known members falls to default and leaves the label
                // as it was.
                switch (value)
                {
                    case AssetValue.None:
                        // None both collapses and empties the label, so its Auto-width column
                        // takes no space.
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

        public bool cancelButtonVisible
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

        /// <summary>
        /// The fixation detection parameters shown in the text boxes; reading parses the boxes
        /// and throws a FormatException when one holds no number.
        /// </summary>
        public ETEventDetection.EventParameters parameters
        {
            get => new ETEventDetection.EventParameters
            {
                VELOCITY_THRESHOLD = double.Parse(Text_VELOCITY_THRESHOLD.Text),
                MAX_GAZE_DEVIATION_DEGREES = double.Parse(Text_MAX_GAZE_DEVIATION_DEGREES.Text),
                MIN_BLINK_DURATION_MS = double.Parse(Text_MIN_BLINK_DURATION_MS.Text),
                RESTRICT_BASE_POINT_MOVEMENT = Check_RESTRICT_BASE_POINT_MOVEMENT.IsChecked == true,
                MAX_BASE_POINT_MOVEMENT_MM = double.Parse(Text_MAX_BASE_POINT_MOVEMENT_MM.Text),
                MAX_BASE_POINT_MOVEMENT_SLOPE = double.Parse(Text_MAX_BASE_POINT_MOVEMENT_SLOPE.Text),
                MIN_DURATION_MS = double.Parse(Text_MIN_DURATION_MS.Text)
            };
            set
            {
                Text_VELOCITY_THRESHOLD.Text = value.VELOCITY_THRESHOLD.ToString();
                Text_MAX_GAZE_DEVIATION_DEGREES.Text = value.MAX_GAZE_DEVIATION_DEGREES.ToString();
                Text_MIN_BLINK_DURATION_MS.Text = value.MIN_BLINK_DURATION_MS.ToString();
                Check_RESTRICT_BASE_POINT_MOVEMENT.IsChecked = value.RESTRICT_BASE_POINT_MOVEMENT;
                Text_MAX_BASE_POINT_MOVEMENT_MM.Text = value.MAX_BASE_POINT_MOVEMENT_MM.ToString();
                Text_MAX_BASE_POINT_MOVEMENT_SLOPE.Text = value.MAX_BASE_POINT_MOVEMENT_SLOPE.ToString();
                Text_MIN_DURATION_MS.Text = value.MIN_DURATION_MS.ToString();
            }
        }

        //  CONSTRUCTOR

        public EventParameterWindow()
        {
            InitializeComponent();
            // Without this subscription the caption's close button would neither set result nor
            // end the dialog.
            CaptionControl.OnCloseEvent += onCaptionControlCloseClick;
        }

        //  METHOD

        private void onCaptionControlCloseClick(object sender, EventArgs e)
        {
            result = ReturnValue.Close;
            // DialogResult can be set only on a window opened with ShowDialog; false becomes
            // ShowDialog's return value.
            this.DialogResult = false;
            this.Close();
        }

        //  EVENT METHOD

        private void onMessageWindowMouseDownEvent(object sender, MouseButtonEventArgs e)
        {
            // DragMove works only while the left button is held, so other buttons are ignored.
            if (e.ChangedButton == MouseButton.Left) this.DragMove();
        }

        private void onOKButtonClickedEvent(object sender, RoutedEventArgs e)
        {
            result = ReturnValue.Ok;
            this.DialogResult = true;
            this.Close();
        }

        private void onCancelButtonClickedEvent(object sender, RoutedEventArgs e)
        {
            result = ReturnValue.Cancel;
            this.DialogResult = false;
            this.Close();
        }
    
        //  ENUM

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
