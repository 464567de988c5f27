/*
 * Collects log messages into one tab per category, newest first, and caps how many each tab keeps.
 * A single instance is built the first time the class is used. Its constructor subscribes to the
 * Logging event and shows the window at once. Each message is formatted on the thread that raised
 * it and queued to the UI dispatcher. Closing only hides the window and stops further messages
 * from being queued.
 */
using core.diagnostics;
using cydetra.gui.project;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace cydetra.gui.diagnostics
{
    public partial class DebugWindow : Window
    {
        //  MEMBER

        private const int MAX_LENGTH = 200;
        /// <summary>
        /// Gates onDebugMessage. It turns true only after Show and turns false when the caption's
        /// close button hides the window.
        /// </summary>
        private bool _active;

        //  PROPERTY

        private static DebugWindow s_instance = new DebugWindow();
        /// <summary>
        /// The backing field is set by a static initializer, so the first use of this type
        /// constructs, subscribes and shows the window.
        /// </summary>
        public static DebugWindow Instance { get => s_instance; }


        //  CONSTRUCTOR

        public DebugWindow()
        {
            InitializeComponent();
            caption.OnCloseEvent += onCloseEvent;
            caption.OnMinimizeEvent += onMinimizeEvent;
            caption.OnMaximizeEvent += onMaximizeEvent;
            // Double-clicking the caption toggles the window's size the same way the maximize
            // button does.
            caption.OnDoubleClickEvent += onMaximizeEvent;
            core.diagnostics.Logging.LoggingEvent += onDebugMessage;
            Show();
            _active = true;
        }

        //  METHOD

        public void create()
        {
        }

        private void onMaximizeEvent(object sender, EventArgs e)
        {
            // A minimized window is not Normal, so this toggle returns it to Normal, as it does
            // from Maximized.
            if (WindowState == WindowState.Normal)
            {
                WindowState = WindowState.Maximized;
            }
            else
            {
                WindowState = WindowState.Normal;
            }
        }

        private void onMinimizeEvent(object sender, EventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void onCloseEvent(object sender, EventArgs e)
        {
            // Hiding keeps the instance and its lists. The Logging subscription stays, but _active
            // makes later messages return early.
            Hide();
            _active = false;
        }

        private void onDrawMoveWindow(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws InvalidOperationException when the left button is not pressed,
                // and the catch swallows it.
                DragMove();
            }
            catch (Exception) { }
        }

        public void onDebugMessage(object sender, LogEventArgs e)
        {
            if (!_active)
                return;


            DateTime time = DateTime.Now;
            // The time is left-aligned in 16 characters and hh is the 12-hour clock. For example,
            // 2:05:03.250 PM gives "02:05:03.250" plus four spaces.
            String message = String.Format("{0,-16:hh:mm:ss.fff} {1}:{2} {3}", time, e.originFile, e.originMember, e.message); ;

            // A tag with no case here is dropped without being shown.
            switch (e.tag)
            {
                case LogTag.DEBUG:
                    invokeUpdate(message, Debug);
                    break;
                case LogTag.EXPERIMENT_DESIGN:
                    invokeUpdate(message, ExperimentDesign);
                    break;
                case LogTag.STIMULUS_DESIGN:
                    invokeUpdate(message, StimulusDesign);
                    break;
                case LogTag.EXCEPTION:
                    invokeUpdate(message, Exception);
                    break;
                case LogTag.CONTROL_ORDER:
                    invokeUpdate(message, ControlOrder);
                    break;
                case LogTag.SENSOR:
                    invokeUpdate(message, Sensor);
                    break;
                case LogTag.EXECUTION:
                    invokeUpdate(message, Execution);
                    break;
            }
        }

        private void invokeUpdate(string message, ListBox list)
        {
            try
            {
                // BeginInvoke queues the change on the window's UI thread, so log events raised on
                // worker threads never touch the list directly.
                Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    list.Items.Insert(0, message);
                    // New entries go on top. When the 201st arrives, index 200, the oldest, is
                    // removed, so each list stays at 200.
                    if (MAX_LENGTH < list.Items.Count)
                    {
                        list.Items.RemoveAt(MAX_LENGTH);
                    }
                }), DispatcherPriority.Render);
            }
            catch
            {
                //application isn't stating
            }
        }

        private void onDebugClear(object sender, RoutedEventArgs e)
        {
            // Each Clear button empties only its own tab and leaves the others as they are.
            Debug.Items.Clear();
        }

        private void onExperimentDesignClear(object sender, RoutedEventArgs e)
        {
            ExperimentDesign.Items.Clear();
        }

        private void onStimulusDesignClear(object sender, RoutedEventArgs e)
        {
            StimulusDesign.Items.Clear();
        }

        private void onExceptionClear(object sender, RoutedEventArgs e)
        {
            Exception.Items.Clear();
        }

        private void onControlOrderClear(object sender, RoutedEventArgs e)
        {
            ControlOrder.Items.Clear();
        }

        private void onSensorClear(object sender, RoutedEventArgs e)
        {
            Sensor.Items.Clear();
        }

        private void onExecutionClear(object sender, RoutedEventArgs e)
        {
            Execution.Items.Clear();
        }
    }
}
