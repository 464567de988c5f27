/*
 * Each of the three ways out sets Status before closing, so a caller reading Status after the
 * window closes knows which one the user took. The checkbox writes its tick back into
 * SendErrorReport through the two-way binding, which finds it because DataContext is the window
 * itself.
 */
using System;
using System.Windows;
using System.Windows.Input;
using cydetra.gui.project;
using System.Windows.Navigation;
using Microsoft.Win32;
using System.Windows.Controls;
using System.Diagnostics;

namespace core.gui
{
    public partial class ExceptionWindow : Window
    {
        public enum StatusValue
        {
            Undefined,
            CaptionClosed,
            ClosedClicked,
            RestartClicked
        }

        /// <summary>
        /// The constructor starts this at ClosedClicked, so a close that skips every handler, such
        /// as Alt+F4, reads as the Close button.
        /// </summary>
        public StatusValue Status;


        public static readonly DependencyProperty SendErrorReportProperty =
            DependencyProperty.Register("SendErrorReport", typeof(bool), typeof(ExceptionWindow));

        public bool SendErrorReport
        {
            get { return (bool)GetValue(SendErrorReportProperty); }
            set { SetValue(SendErrorReportProperty, value); }
        }

        public ExceptionWindow() 
        {
            InitializeComponent();
            CaptionControl.OnCloseEvent += onCaptionControlCloseClicked;
            Status = StatusValue.ClosedClicked;
            SendErrorReport = false;
            // Without this, the checkbox binding finds no SendErrorReport source.
            DataContext = this;
        }

        private void onCaptionControlCloseClicked(Object sender, EventArgs e)
        {
            Status = StatusValue.CaptionClosed;
            this.Close();
        }

        private void onRestartButtonClicked(Object sender, RoutedEventArgs e)
        {
            Status = StatusValue.RestartClicked;
            this.Close();
        }

        private void onCloseButtonClicked(Object sender, RoutedEventArgs e)
        {
            Status = StatusValue.ClosedClicked;
            this.Close();
        }

        private void onExceptionWindowMouseDownEvent(Object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                // DragMove throws unless the left button is down, hence the check.
                this.DragMove();
            }
        }

        private void onHyperlinkRequestNavigateEvent(Object sender, RequestNavigateEventArgs e)
        {
            // On .NET Core, UseShellExecute defaults to false, so without it the URL would be run
            // as a program path instead of opening in the default browser.
            Process.Start(new ProcessStartInfo(e.Uri.ToString()) { UseShellExecute = true });
        }
    }
}
