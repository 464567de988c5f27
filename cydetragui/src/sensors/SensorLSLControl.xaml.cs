/*
 * Drives a panel for a lab data stream, whose events do most of the work. A connect event sets up
 * the live chart for the reported number of streams with a two-second window, and every sample
 * that arrives is plotted on the UI thread. Status events redraw the info label and toggle, or
 * show an error. On load the control loads and connects the sensor and shows its details; on
 * unload, and in disable after every handler has been removed, it stops and disconnects the
 * sensor.
 */
using core.diagnostics;
using core.gui;
using core.project;
using core.sensors;
using core.settings;
using cydetra.gui.analysis;
using System;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using cydetra.gui.project;
using cydetra.localization;

namespace cydetra.gui.sensors
{
	/// <summary>
	/// Interaction logic for SensorLSLControl.xaml
	/// </summary>
	public partial class SensorLSLControl : UserControl, ISensorControl
	{
		#region Start/Stop Handling

		#region Construction

		#region Init
		private SensorLSL _sensor;

		public SensorLSLControl(SensorLSL sensor)
		{
			InitializeComponent();

			Logging.info(this, LogTag.GUI);

			// init system toggle
			this.enableSystemToggleButton.ToggleSystemEvent += onEnableButtonToggled;

			// activate eventHandler
			_sensor = sensor;
			// Unlike the eye-tracker panel, the sensor events are subscribed in the constructor,
			// so they reach this control even before it loads; disable is the only place that
			// removes them.
			_sensor.Loaded += onSensorLoaded;
			_sensor.Connected += onSensorConnected;
			_sensor.LSLSampleArrived += onSensorDataReceived;
			_sensor.SensorStatusEvent += onSensorStatusEvent;
		}
		#endregion
		#region Destroy
		public void disable()
		{
			this.Loaded -= onLoaded;
			this.Unloaded -= onUnloaded;
			// deactivate eventHandler
			_sensor.Loaded -= onSensorLoaded;
			_sensor.Connected -= onSensorConnected;
			_sensor.LSLSampleArrived -= onSensorDataReceived;
			_sensor.SensorStatusEvent -= onSensorStatusEvent;

			disconnectSensor();
			_sensor = null;
		}
        #endregion
        #endregion
        #region Sensor Event
        private void onSensorDataReceived(Object sender, LSLSample sample)
		{
			ChartControl.DataPoint item = new ChartControl.DataPoint();
			item.timestamp = sample.time;
			item.x = sample.samples[0];


			// Samples may arrive on the stream's own thread. BeginInvoke queues the plot without
			// blocking the sender, and samples already on the UI thread are plotted directly.
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.BeginInvoke(new Action(() =>
				{
					xtControl.addLSLSample(sample, Brushes.Black);
				}));
			}
			else
			{
				xtControl.addLSLSample(sample, Brushes.Black);
			}

		}
		private void onSensorConnected(Object sender, int dataStreams)
		{
			if (!Dispatcher.CheckAccess())
			{
				// The chart's channel count is set by this call, and updateControl later shows it;
				// new TimeSpan(0, 0, 2) is a two-second visible window.
				Dispatcher.BeginInvoke(new Action(() =>
				{
					// TimeSpan two seconds
					xtControl.initRealtimeContent(dataStreams, new TimeSpan(0, 0, 2));
				}));
			}
			else
			{
				// TimeSpan two seconds
				xtControl.initRealtimeContent(dataStreams, new TimeSpan(0, 0, 2));
			}
		}

		private void onSensorLoaded(Object sender, bool e)
		{
		}
        #endregion

        #region Handle TrackingSource Events
        private void onEnableButtonToggled(Object button, ToggleButtonUserControl.ToggleEventArgs e)
		{
			// Active is negated, so a button reported as active asks for a stop.
			enableTracking(!e.Active);
		}

		private void enableTracking(bool enable)
		{
			Logging.info(this, LogTag.GUI, $"Enable: {enable}");

			// controller toggled
			if (enable)
			{
				if (_sensor.Start())
				{
					enableSystemToggleButton.activateInvoked("tracking enabled", true); // Enable Summary
				}
				else
				{
					enableSystemToggleButton.deactivateInvoked("tracking disabled", true); // Disable Summary
				}
			}
			else
			{
				// Whatever Stop returns, the button ends up disabled.
				if (_sensor.Stop())
				{
					enableSystemToggleButton.deactivateInvoked("tracking disabled", true); // Disable Summary
				}
				else
				{
					enableSystemToggleButton.deactivateInvoked("tracking disabled", true); // Disable Summary
				}
			}

		}
        #endregion
        #region SensorStatusEvent

        private void onSensorStatusEvent(Object sender, Sensor.SensorStatusArgs statusEvent)
		{
			switch(statusEvent)
            {
				case Sensor.SensorControlStatusArgs args:
					// Invoke blocks the raising thread until updateControl has finished on the UI
					// thread.
					Dispatcher.Invoke(new Action(() => updateControl()));
					break;
				case Sensor.SensorErrorArgs args:
					// An error turns the toggle off and shows the message, but does not redraw the
					// panel.
					enableSystemToggleButton.deactivateInvoked("Unexpected Behavior", true);
					Dispatcher.Invoke(new Action(() => setStatus(args.Message, args.Arguments)));
					break;
            }
		}
		#endregion
		#region Monitoring Update
		/// <summary>
		/// Set Status message.
		/// </summary>
		private void setStatus(string message, params object[] args)
		{
			if (String.IsNullOrEmpty(message))
			{
				statusLabel.Text = String.Empty;
				statusLabel.ToolTip = String.Empty;
				return;
			}

			statusLabel.bind(AccessText.TextProperty, message, args);
			statusLabel.bind(AccessText.ToolTipProperty, message, args);
		}

		/// <summary>
		/// Update the sensor's vital signs.
		/// </summary>
		public void updateControl()
		{
			Logging.info(this, LogTag.GUI);

			if (!_sensor.isLoaded)
			{
				infoLabel.Content = "";
				setStatus("Not initialized sensor");
				enableSystemToggleButton.deactivateInvoked("not loaded", true); // Disable Summary
				return;
			}
			else if (!_sensor.isConnected)
			{
				infoLabel.Content = "";
				setStatus("Not connected to server");
				enableSystemToggleButton.deactivateInvoked("not connected", true); // Disable Summary
				return;
			}
			
			infoLabel.Content = _sensor.GetName();
			String source = _sensor.GetProductType();
			infoLabel.Content += Environment.NewLine + "Source: " + (source == String.Empty ? "-" : source);
			// Channels shows the chart's channel count as set by the latest connect event.
			infoLabel.Content += Environment.NewLine + "Channels: " + xtControl.channels.ToString();

			if (_sensor.isStarted)
			{   
				setStatus("acquisition enabled");
				enableSystemToggleButton.activateInvoked("acquisition enabled", true); // Enable Summary * true means programmatically increment 
			}
			else
			{
				setStatus("acquisition disabled");
				enableSystemToggleButton.deactivateInvoked("acquisition disabled", true); // Disable Summary
			}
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

			if (!_sensor.Load())
				return;

			if (!_sensor.Connect()) // connect to server
				return;

			// base init
			updateControl();
		}
		private void onUnloaded(object sender, RoutedEventArgs e) {
			// Unloading stops and disconnects the sensor, so the next load has to run Load and
			// Connect again, and onLoaded does.
			disconnectSensor();
		}

		#endregion

		#region Sensor Handling
		/// <summary>
		/// The sensor is stopped before the connection is closed.
		/// </summary>
		private void disconnectSensor()
		{
			_sensor.Stop();
			_sensor.Disconnect();
		}
		#endregion
		#endregion
	}
}
