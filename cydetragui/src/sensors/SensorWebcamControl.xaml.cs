/*
 * Hosts a webcam preview inside a WPF panel and starts or stops capture from a toggle. On load the
 * control gives the sensor the current thread's core dispatcher, loads it and reads its device
 * settings, then places the sensor's capture element in the grid below the first row across both
 * columns; unload removes that element again. Info changes from the sensor update a label, and an
 * ELException from loading, starting or stopping is shown in the connected status with the other
 * two status labels cleared.
 */
using core.diagnostics;
using core.project;
using cydetra.gui.project;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Windows.UI.Core;

namespace cydetra.gui.sensors
{
    /// <summary>
    /// Interaction logic for SensorWebcamControl.xaml
    /// </summary>
    public partial class SensorWebcamControl : UserControl, ISensorControl
    {
        private SensorWebcam m_sensor;
        /// <summary>
        /// Device settings; the list starts empty and is replaced when the control loads.
        /// </summary>
        private List<String> m_settings;

        public SensorWebcamControl(SensorWebcam sensor)
        {
            InitializeComponent();

            // base init
            EnableSystemToggleButton.ToggleSystemEvent += EnableSystemToggleButton_ToggleSystemEvent;
            this.Loaded += SensorWebcamControl_Loaded;

            m_sensor = sensor;
            m_settings = new List<String>();
            m_sensor.PropertyChanged += sensor_PropertyChanged;
        }
        /// <summary>
        /// sensor_PropertyChanged reads m_sensor with ?., so after this a late notification sets
        /// the info label to null instead of throwing.
        /// </summary>
        public void disable()
        {
            this.Loaded -= SensorWebcamControl_Loaded;
            this.Unloaded -= UserControl_Unloaded;
            // The sensor keeps its one capture element, so the next control can host it.
            UserControl_Unloaded(this, null);

            m_sensor = null;
        }

        private void sensor_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Only Info updates the panel; the other property names are recognised and
                // ignored.
                case "Info":
                    info.Content = m_sensor?.Info;
                    break;
                case "Loaded":
                    break;
                case "Connected":
                    break;
                case "Running":
                    break;
                case "Recording":
                    break;
                default:
                    break;
            }
        }

        private void SensorWebcamControl_Loaded(object sender, RoutedEventArgs e)
        {
            var captureElement = m_sensor.getCaptureElement();
            captureElement.Margin = new Thickness(10);
            grid.Children.Add(captureElement);

            // Row 1 and column 0, spanning two columns, put the preview under the first row across
            // the full width.
            Grid.SetRow(captureElement, 1);
            Grid.SetColumn(captureElement, 0);
            Grid.SetColumnSpan(captureElement, 2);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            var captureElement = m_sensor.getCaptureElement();
            // The element is removed by reference, so this only takes effect if getCaptureElement
            // returns the same object that was added on load.
            grid.Children.Remove(captureElement);
        }

        #region Event Handler

        private void EnableSystemToggleButton_ToggleSystemEvent(Object button, ToggleButtonUserControl.ToggleEventArgs e)
        {
            // Active is negated, so an active button asks to stop the webcam.
            EnableWebcam(!e.Active);
        }

        private void EnableWebcam(bool enable)
        {
            try
            {
                if (enable)
                {
                    m_sensor.Start();
                }
                else
                {
                    m_sensor.Stop();
                }

            }
            catch (core.gui.ELException e)
            {
                this.statusConnected.Content = e.Message;
                this.statusRunning.Content = string.Empty;
                this.statusRecording.Content = string.Empty;
            }
        }

        #endregion

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (m_sensor is null)
            {
                return;
            }

            try
            {
                // The toggle is forced off first, so it shows "not running" even if loading then
                // throws.
                EnableSystemToggleButton.deactivateInvoked("not running", true); // Disable Summary
                // The sensor gets the core dispatcher before Load, and Load is followed by reading
                // the device settings; an ELException at any step skips the rest and shows its
                // message.
                name.Content = m_sensor.GetName();

                // register dispatcher directly
                m_sensor.setDispatcher(Windows.UI.Core.CoreWindow.GetForCurrentThread()?.Dispatcher);
                // check and load
                m_sensor.Load();

                // config combo boxes
                m_settings = m_sensor.getDeviceSettings();

            }
            catch (core.gui.ELException exception)
            {
                this.statusConnected.Content = exception.Message;
                this.statusRunning.Content = string.Empty;
                this.statusRecording.Content = string.Empty;
            }
        }
    }
}
