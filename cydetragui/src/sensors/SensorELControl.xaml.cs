/*
 * Drives the eye-tracker panel. A toggle starts or stops the sensor. Status events from the sensor
 * are moved onto the UI thread and redraw the panel, and a button runs a calibration with the
 * chosen point count on a worker task. On load the control loads and connects the sensor, sets it
 * to the configured display and shows its details, and only then subscribes gaze samples to the
 * tracking monitor and status events to the panel. disable undoes those subscriptions and stops
 * the sensor, and any change to the global app settings sets the display again.
 */
using core.diagnostics;
using core.gui;
using core.project;
using core.sensors;
using core.settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Threading.Tasks;
using cydetra.gui.project;
using cydetra.localization;

namespace cydetra.gui.sensors
{
    /// <summary>
    /// Interaction logic for SensorELControl.xaml
    /// </summary>
    public partial class SensorELControl : UserControl, ISensorControl
	{
		#region Start/Stop Handling

		#region Construction

		#region Init
		/// <summary>
		/// Sensor this panel drives. It is set in the constructor and cleared by disable;
		/// updateControl returns early when it is null, while the other handlers read it directly.
		/// </summary>
		private SensorEL _sensor;

		public SensorELControl(SensorEL sensor)
		{
			InitializeComponent();

			Logging.info(this, LogTag.GUI);

			_sensor = sensor;
			this.enableSystemToggleButton.ToggleSystemEvent += onEnableButtonToggled;
			// The settings object is static and outlives the control, so disable must remove this
			// handler; otherwise the event keeps the control reachable and keeps calling
			// setActiveScreen.
			GlobalSettings.appSettings.Changed += onGlobalSettingsChanged;
        }
		#endregion

		#region Destroy
		/// <summary>
		/// Teardown order: the settings and lifecycle handlers go first, then the sensor event
		/// handlers, then the sensor is stopped. The reference is cleared last because
		/// disconnectSensor still reads _sensor.
		/// </summary>
		public void disable()
		{
			GlobalSettings.appSettings.Changed -= onGlobalSettingsChanged;

			this.Loaded -= onLoaded;
			this.Unloaded -= onUnloaded;
			// deactivate eventHandler
			_sensor.GazeSampleEvent -= trackingMonitor.onGazeSample;
			_sensor.SensorStatusEvent -= onSensorStatusEvent;

			disconnectSensor();
			_sensor = null;
		}
		#endregion

		#endregion

		#region Handle TrackingSource Events
		private void onEnableButtonToggled(Object button, ToggleButtonUserControl.ToggleEventArgs e)
		{
			// Active is negated, so a button reported as active asks for a stop and an inactive
			// one asks for a start.
			enableTracking(!e.Active);
		}

		private void enableTracking(bool enable)
		{
			Logging.info(this, LogTag.GUI, $"Enable: {enable}");

			// reset status message
			setStatus(null);

			if(enable)
            {
				// The display is set before Start so the sensor starts on the screen currently
				// chosen in the app settings.
				setActiveScreen();
				// The button follows the real result of Start, not the click, so a failed start
				// puts it back to disabled. Every change in this control passes true as the second
				// argument.
				if (_sensor.Start())
				{
					enableSystemToggleButton.activateInvoked(Tr.t["Tracking enabled"], true); // Enable Summary * true means programmatically increment 
				}
				else
				{
					enableSystemToggleButton.deactivateInvoked(Tr.t["Tracking disabled"], true); // Disable Summary
				}
            }
			else
            {
				// The result of Stop is not checked, so the button always goes to disabled here.
				_sensor.Stop();
				enableSystemToggleButton.deactivateInvoked(Tr.t["Tracking disabled"], true); // Disable Summary
			}

		}
		#endregion

		#region SensorStatusEvent
		private void onSensorStatusEvent(Object sender, Sensor.SensorStatusArgs statusEvent)
		{
			// Invoke runs the handling on the UI thread, which owns the labels and buttons, and
			// blocks the thread that raised the event until it is done.
			Dispatcher.Invoke(() => {
				switch(statusEvent)
                {
					// A control-status event first redraws the whole panel, then replaces the
					// status text set by updateControl with the event's own message; a null or
					// empty message leaves the status line blank.
					case Sensor.SensorControlStatusArgs args:
						updateControl();
						setStatus(args.Message, args.Arguments);
						break;
					// An error forces the button off and clears the panel before the error text is
					// shown. Status argument types that match neither case are ignored.
					case Sensor.SensorErrorArgs args:
						enableSystemToggleButton.deactivateInvoked("Unexpected Behavior", true);
						resetControl();
						setStatus(args.Message, args.Arguments);
						break;
                }
			});
		}
		#endregion

        #region Monitoring Update

        /// <summary>
        /// Reset the states of the UI controls.
        /// </summary>
        private void resetControl()
        {
            // Clears the monitor, disables calibration and empties the method list, so no stale
            // point-count choice survives a lost sensor.
            trackingMonitor.Cleanup();

            calibrateButton.IsEnabled = false;
            calibrationMethodComboBox.IsEnabled = false;
            calibrationMethodComboBox.ItemsSource = null;
            infoLabel.Text = string.Empty;

            setStatus(string.Empty);
        }

        /// <summary>
        /// Set Status message.
        /// </summary>
        private void setStatus(string message, params object[] args)
        {
			// A null or empty message clears both text and tooltip, which is how callers reset the
			// status line; any other message is bound with its args to both properties.
			if (String.IsNullOrEmpty(message))
			{
				statusLabel.Text = String.Empty;
				statusLabel.ToolTip = String.Empty;
				return;
			}

			statusLabel.bind(AccessText.TextProperty, message, args);
			statusLabel.bind(AccessText.ToolTipProperty, message, args);
		}

        public void updateControl()
        {

            Logging.info(this, LogTag.GUI);

            if (_sensor == null)
                return;

            // Loaded is checked before connected. Either failure resets the panel, shows the
            // reason, forces the toggle off and returns before any device details are asked for.
            if (!_sensor.isLoaded)
            {
                resetControl();
                setStatus("Sensor not initialized");
                enableSystemToggleButton.deactivateInvoked("not loaded", true); // Disable Summary
                return;
            }
            else if (!_sensor.isConnected)
            {
                resetControl();
                setStatus("Not connected to server");
                enableSystemToggleButton.deactivateInvoked("not connected", true); // Disable Summary
                return;
            }

            // get model
            name.Text = _sensor.GetName();
            String model = _sensor.GetProductType();
            String sn = _sensor.GetSerialNumber();

            // update model and ref labels
            infoLabel.Text = _sensor.GetName();
            // An empty product type or serial number is shown as "-", so the label always has
            // three lines; for example, type "" and serial "123" give the name, "-" and "SN: 123".
            infoLabel.Text += Environment.NewLine + (model == String.Empty ? "-" : model);
            infoLabel.Text += Environment.NewLine + "SN: " + (sn == String.Empty ? "-" : sn);

            // setup calibration / referencing controls
            if (_sensor.GetSettings().Count >= 1)
            {
                // Only the first settings entry is used, and each of its values is offered as a
                // calibration point count.
                Sensor.Settings cal = _sensor.GetSettings()[0];
                calibrateButton.IsEnabled = true;
                calibrationMethodComboBox.IsEnabled = true;

                // clear comboBox
                calibrationMethodComboBox.ItemsSource = null;

                List<ComboBoxItem> items = new List<ComboBoxItem>();
                for (int i = 0; i < cal.settings.Count; ++i)
                {
                    ComboBoxItem item = new ComboBoxItem();
                    // The text shows the count with " Point", while Tag keeps the raw value that
                    // startCalibrationAsync later converts.
                    item.Content = cal.settings[i] + " Point";
                    item.Tag = cal.settings[i];
                    items.Add(item);
                }

                // Sorts ascending by the numeric Tag, so counts 9, 2 and 5 become 2, 5 and 9, and
                // the smallest count is preselected below.
                items.Sort((ComboBoxItem x, ComboBoxItem y) =>
                {
                    return (Convert.ToInt32(x.Tag) - Convert.ToInt32(y.Tag));
                });
                calibrationMethodComboBox.ItemsSource = new List<ComboBoxItem>(items);
                if (1 <= items.Count)
                {
                    calibrationMethodComboBox.SelectedItem = items[0];
                }
            }

			// This overrides the enabling above: the calibration controls are usable only while
			// the sensor is started, whatever settings exist.
			calibrateButton.IsEnabled = _sensor.isStarted;
			calibrationMethodComboBox.IsEnabled = _sensor.isStarted;

			if (_sensor.isStarted)
			{   
				setStatus(Tr.t["Tracking enabled"]);
				enableSystemToggleButton.activateInvoked(Tr.t["Tracking enabled"], true); // Enable Summary * true means programmatically increment 
			}
			else
			{
				setStatus(Tr.t["Tracking disabled"]);
				enableSystemToggleButton.deactivateInvoked(Tr.t["Tracking disabled"], true); // Disable Summary
				// When tracking is off the monitor is cleared, so it shows no old gaze trace.
				trackingMonitor.Cleanup();

			}
		}
        #endregion

        #region Calibration
        private async void onCalibrateClicked(object sender, RoutedEventArgs e)
        {
            // Calibration is silently skipped when the sensor is not connected.
            if (!_sensor.isConnected)
                return;

            try
            {
                // The status shows the point count that was asked for; only an ELException turns
                // into an error message.
                int numCalibrationPoints = await startCalibrationAsync();
                setStatus(Tr.t["{0}-points calibrated"], numCalibrationPoints);
            }
            catch (ELException ex)
            {
                setStatus(Tr.t["Calibration error: {0}"], ex.Message);
            }
        }

        private async Task<int> startCalibrationAsync()
        {
            var item = calibrationMethodComboBox.SelectedItem as ComboBoxItem;
            // The point count comes from the Tag set in updateControl, not from the displayed
            // text.
            int numCalibrationPoints = Convert.ToInt32(item.Tag);
            // The calibration runs on the thread pool so the UI stays responsive while it runs.
            // Its return value is discarded, and the method returns the requested count.
            await Task.Run(() =>
            {
                return _sensor.calibrateByMethod(numCalibrationPoints);
            }).ConfigureAwait(false);

            return numCalibrationPoints;
        }
        #endregion

        #region Event Handler

        private void onLoaded(object sender, RoutedEventArgs e)
        {

            Logging.info(this, LogTag.GUI);

            // deactivate error message
            setStatus(null);

            // Log an error if the sensor is not defined
            if (_sensor == null)
            {
                Logging.error(this, LogTag.GUI, "sensor is not initialized");
                return;
            }

            // Load and then Connect must both succeed; if either fails the method returns before
            // the panel is drawn and before any sensor events are subscribed.
            if (!_sensor.Load())
                return;

            if (!_sensor.Connect()) // connect to server
                return;


            // base init
            setActiveScreen();
            updateControl();
            // activate eventHandler
            _sensor.GazeSampleEvent += trackingMonitor.onGazeSample;
            // Subscribing comes last, after the first draw, so samples and status events only
            // reach a panel that already shows the connected sensor.
            _sensor.SensorStatusEvent += onSensorStatusEvent;
        }

        private void onUnloaded(object sender, RoutedEventArgs e)
        {
            // onLoaded subscribes again on the next visit
            _sensor.GazeSampleEvent -= trackingMonitor.onGazeSample;
            _sensor.SensorStatusEvent -= onSensorStatusEvent;
        }

        #endregion

        #region Sensor Handling
        /// <summary>
        /// Only stops the sensor; unlike the LSL panel, it does not disconnect it.
        /// </summary>
        private void disconnectSensor()
        {
            _sensor.Stop();
        }
        #endregion

        #endregion

        #region Global Settings Handling

        private void onGlobalSettingsChanged(object sender, EventArgs e)
        {
            setActiveScreen();
        }
        #endregion

        #region Helper Functions

        private void setActiveScreen()
        {
            // A failure is only logged, and the panel's state stays as it is.
            if (!_sensor.changeActiveScreenWithForce(GlobalSettings.appSettings.display))
            {
                Logging.error(this, LogTag.GUI, "Failed to set active screen (" + GlobalSettings.appSettings.display + "), cannot stop the server.");
            }
        }
		#endregion
	}
}
