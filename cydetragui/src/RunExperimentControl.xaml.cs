/*
 * Runs an experiment from the screen. The run and dry-run buttons build a presentation window and
 * an executor configuration for the selected display, point the screen duplicator at that display,
 * and await the executor; finalizeAsync then tears everything down. A non-null executor is the
 * only marker of a running experiment, so every start or abort decision depends on runAsync
 * setting it and finalizeAsync clearing it. Executor status reports come in through an event
 * handler that routes each UI change through the Dispatcher. This control is handed to the
 * configurator as its recorder, and its startRecording and stopRecording drive the duplicator's
 * file recording while an observer panel mirrors the duplicated display.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading.Tasks;
using cydetra.localization;
using SharpDX;
using Vector4 = SharpDX.Vector4;
using core.settings;
using core.project;
using core.util;
using core.diagnostics;
using core.engine;
using core.gui;
using core.licenses;
using core.presentation;
using cydetra.gui.sensors;
using cydetra.gui.stimulus;
using cydetra.gui.presentation;
using System.Collections.Generic;

namespace cydetra.gui
{
    /// <summary>
    /// Interaction logic for RunExperimentControl.xaml
    /// </summary>
    public partial class RunExperimentControl : UserControl, IEventReceiver, IExperimentRecorder, IDisposable
    {
        /// <summary>
        /// Derived from the executor field rather than stored, so it cannot fall out of step with
        /// it: true from the executor's creation in runAsync until finalizeAsync sets it back to
        /// null.
        /// </summary>
        private bool _isExperimentRunning { get => _experimentExecutor != null; }

        private Project _project;
        private PresentationWindow _presentationWindow;
        private ExecutorConfigurator _experimentConfig;
        private ExperimentExecutor _experimentExecutor;
        /// <summary>
        /// Display picked in the monitor control when a run starts; it is null between runs, and
        /// the observer sizing then falls back to the default stimulus dimensions.
        /// </summary>
        private DisplaySettings _presentationDisplay;

        /// <summary>
        /// The same options object is given to the duplicator. runAsync writes the capture display
        /// and output directory into it, and startRecording later reads the output directory back
        /// to build each record file path.
        /// </summary>
        private WinDuplicatorOptions _duplicatorOpt;
        private Duplicator.Duplicator _duplicator;

        /// <summary>
        /// Sensor controls are cached per sensor, so a reload reuses existing controls instead of
        /// creating new ones; only resetControl disables and empties the cache.
        /// </summary>
        private Dictionary<Sensor, System.Windows.UIElement> _sensorControls;
        private ObserverControl _observerControl = null;

        /// <summary>
        /// Two-way by default so the name text box writes edits back; an empty or whitespace value
        /// is replaced by a random name on load and before each run.
        /// </summary>
        public static readonly DependencyProperty participantNameProperty = DependencyProperty.Register(nameof(participantName), typeof(string), typeof(RunExperimentControl), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public string participantName { get => (string)GetValue(participantNameProperty); set => SetValue(participantNameProperty, value); }

        private static readonly Thickness CONTROLS_MARGIN = new Thickness(2, 2, 15, 2);

        /// <summary>
        /// Constructor 
        /// </summary>
        public RunExperimentControl()
        {
            InitializeComponent();

            // screen duplication
            initializeDuplicator();

            // sensors
            _sensorControls = new Dictionary<Sensor, System.Windows.UIElement>();
            // A single observer control lives as long as this control and is re-added at the top
            // of the sensor list on every load.
            _observerControl = new ObserverControl();
            _observerControl.Margin = CONTROLS_MARGIN;

            // The duplicator renders into the observer panel's native handle; these handlers
            // attach and detach that handle as the panel's window comes and goes, and a host size
            // change recomputes the render size.
            _observerControl.observerPanel.HandleCreated += onObserverDuplicateHandleCreated;
            _observerControl.observerPanel.HandleDestroyed += onObserverDuplicateHandleDestroyed;
            _observerControl.observerHost.SizeChanged += onObserverHostSizeChanged;

            // listen to licensing
            ApplicationEngine.instance.licensing.licenseChanged += onLicenseStatusChanged;
        }

        /// <summary>
        /// Configures recording at 30 fps with the live preview capped at 20 fps, and captures no
        /// cursor, microphone or system sound.
        /// </summary>
        private void initializeDuplicator()
        {
            _duplicatorOpt = new WinDuplicatorOptions();
            _duplicatorOpt.MaxRenderingFrameRate = 20.0f;
            _duplicatorOpt.RecordingFrameRate = 30.0f;
            _duplicatorOpt.ShowCursor = false;
            _duplicatorOpt.CaptureMicrophone = false;
            _duplicatorOpt.CaptureSound = false;

            var adapter = _duplicatorOpt.Adapter; // force update adapters
            var display = _duplicatorOpt.CaptureDisplay; // force update displays
            
            _duplicator = new Duplicator.Duplicator(_duplicatorOpt);
            _duplicator.RenderTargetSize = Size2.Empty; // leave empty until experiment starts
        }


        /// <summary>
        /// Releases the duplicator and closes and disposes the presentation window only when called
        /// with disposing set; otherwise it does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _duplicator?.Dispose();
                _duplicator = null;
                _duplicatorOpt = null;

                _presentationWindow?.Close();
                _presentationWindow?.Dispose();
                _presentationWindow = null;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Pushes an abort event if a run is active but does not wait for it to finish. It then
        /// disables and drops every cached sensor control, so the next load builds them anew, and
        /// draws a fresh participant name.
        /// </summary>
        public void resetControl()
        {
            if (_isExperimentRunning)
            {
                pushEvents(new EventFinalize(EventFinalize.Manner.Abort));
            }

            foreach (var control in _sensorControls.Values)
            {
                Assert.assert(control is ISensorControl);
                (control as ISensorControl).disable();
            }
            _sensorControls.Clear();

            sensorStackPanel.Children.Clear();
            randomizeRecordingName();
        }

        /// <summary>
        /// Rebuilds the sensor list from the project's latest setup: observer first, then one
        /// control per used sensor, creating controls only for sensors not yet cached. _project
        /// must already be set by onProjectSelected.
        /// </summary>
        private void addSensorControls()
        {
            var setup = _project.getLatestSetup();

            sensorStackPanel.Children.Clear(); // clear old ones

            sensorStackPanel.Children.Add(_observerControl);

            for (int i = 0; i < setup.getNumUsedSensors(); i++)
            {
                var sensor = setup.getUsedSensor(i);

                if (!_sensorControls.ContainsKey(sensor))
                {
                    var sensorControl = SensorControlManager.create(sensor);
                    sensorControl.Margin = CONTROLS_MARGIN;
                    _sensorControls.Add(sensor, sensorControl);
                }

                sensorStackPanel.Children.Add(_sensorControls[sensor]);
            }
        }


        /// <summary>
        /// Produces "P" plus a three-digit zero-padded number below 1000; for example, 7 gives P007
        /// and 415 gives P415.
        /// </summary>
        private void randomizeRecordingName()
        {
            participantName = $"P{ThreadSafeRandom.instance.Next(1000):000}";
        }

        /// <summary>
        /// Only stores the project; the sensor list picks it up on the next load.
        /// </summary>
        public void onProjectSelected(object sender, Project project)
        {
            Logging.info(this);
            _project = project;
        }

        /// <summary>
        /// Sensor list and buttons are refreshed only when no run is active, so leaving and
        /// returning to the screen during an experiment keeps the running state as it was.
        /// </summary>
        private void onLoaded(object sender, RoutedEventArgs e)
        {
            Logging.info(this);

            if (string.IsNullOrWhiteSpace(participantName))
            {
                randomizeRecordingName();
            }

            if (!_isExperimentRunning)
            {
                statusLabel.Content = string.Empty;
                addSensorControls();
                setExperimentReady();
            }
        }

        private void onUnloaded(object sender, RoutedEventArgs e)
        {
            Logging.info(this);
        }

        /// <summary>
        /// Only the run button follows the license; the dry-run button is untouched. A failure
        /// report leaves the current state, and any other status type triggers an assertion.
        /// </summary>
        private void onLicenseStatusChanged(object sender, LicensingProtocol.LicenseStatus args)
        {
            if (args is LicensingProtocol.Activated || args is LicensingProtocol.ActivatedWithInfo)
            {
                runButton.IsEnabled = true;
            }
            else if (args is LicensingProtocol.Deactivated)
            {
                runButton.IsEnabled = false;
            }
            else if (args is LicensingProtocol.Failure)
            {
                // do nothing here
            }
            else
            {
                Assert.fail();
            }
        }

        private void onObserverDuplicateHandleCreated(
            object sender,
            EventArgs e)
        {
            // connect to the new handle
            if (_duplicator != null)
            {
                _duplicator.RenderTargetHandle = _observerControl.observerPanel.Handle;
            }
        }

        private void onObserverDuplicateHandleDestroyed(
            object sender,
            EventArgs e)
        {
            // disconnect to the new handle - will be recreated lately
            if (_duplicator != null)
            {
                _duplicator.RenderTargetHandle = IntPtr.Zero;
            }
        }

        private void onObserverHostSizeChanged(
            object sender,
            SizeChangedEventArgs e)
        {
            var disp = _presentationDisplay ?? _presentationDisplay;

            // Aspect ratio comes from the run's display bounds, or the default stimulus size
            // between runs. For example, a 1920×1080 display with an 800-wide host gives a host
            // height of 450 and a render size of 800×450.
            double presentationWidth = (disp != null) ? disp.Bounds.Width : Default.StimulusWidth;
            double presentationHeight = (disp != null) ? disp.Bounds.Height : Default.StimulusHeight;

            double presentationAspectRatio = presentationWidth / presentationHeight;

            // set the content size
            _observerControl.observerHost.Height = _observerControl.observerHost.ActualWidth / presentationAspectRatio;

            // update renderer target size
            _duplicator.RenderTargetSize = new Size2(
                (int)Math.Round(_observerControl.observerHost.ActualWidth),
                (int)Math.Round(_observerControl.observerHost.Height));
        }

        /// <summary>
        /// One button both starts and stops a run: while running it pushes an abort event,
        /// otherwise it starts a recording run. If runAsync throws, the error is logged and the run
        /// is finalized irregularly, so the window is closed without calling end.
        /// </summary>
        private async void onRunClicked(object sender, RoutedEventArgs e)
        {
            if (!_isExperimentRunning)
            {
                try
                {
                    await runAsync(dryRun: false);
                }
                catch (Exception ex)
                {
                    Logging.error(this, LogTag.Error, ex.Message);
                    await finalizeAsync(regularly: false);
                }
            }
            else
            {
                pushEvents(new EventFinalize(EventFinalize.Manner.Abort));
            }
        }

        /// <summary>
        /// Mirrors onRunClicked for dry runs. Both check the running flag, so only one run of
        /// either kind can exist at a time.
        /// </summary>
        private async void onDryRunClicked(object sender, RoutedEventArgs e)
        {
            if (!_isExperimentRunning)
            {
                try
                {
                    await runAsync(dryRun: true);
                }
                catch (Exception ex)
                {
                    Logging.error(this, LogTag.Error, ex.Message);
                    await finalizeAsync(regularly: false);
                }
            }
            else
            {
                pushEvents(new EventFinalize(EventFinalize.Manner.Abort));
            }
        }

        /// <summary>
        /// Order matters: pick the display, create the window and configurator, write display and
        /// record directory into the duplicator options, create the executor and subscribe to it,
        /// start duplication, then await the run. A missing setup returns before anything is
        /// created.
        /// </summary>
        private async Task runAsync(bool dryRun)
        {
            if (_isExperimentRunning)
            {
                return;
            }

            var setup = _project.getLatestSetup();
            if (setup == null)
            {
                return;
            }


            statusLabel.Content = string.Empty;

            if (string.IsNullOrWhiteSpace(participantName))
            {
                randomizeRecordingName();
            }

            Assert.assert(monitorControl != null);
            _presentationDisplay = monitorControl.selectedDisplay;
            Assert.assert(_presentationDisplay != null);

            // create monitor
            _presentationWindow = new PresentationWindow(_presentationDisplay, this);

            // experiment configurator, mainly for preparing the executor
            _experimentConfig = new ExecutorConfigurator
            {
                dryRun = dryRun,
                experiment = setup,
                presentation = _presentationWindow,
                recorder = this,
                presentationDisplay = _presentationDisplay,
                participantID = participantName,
                prefetchProgressCallback = new Progress<double>(onPrefetchProgress),
            };

            // now we can start the screen duplicator
            _duplicatorOpt.CaptureDisplay = _presentationDisplay.IdentifierName;
            // The output directory is read from the configurator, so the configurator must already
            // exist here.
            _duplicatorOpt.OutputDirectoryPath = _experimentConfig.currentRecordDirPath;

            // create executor
            _experimentExecutor = new ExperimentExecutor(_experimentConfig);
            // Subscribed before the run is awaited so status changes raised during the run reach
            // the handler.
            _experimentExecutor.ExperimentStatusEvent += onExperimentExecutorStatusChangedAsync;

            // start rendering
            startDuplicate();

            // now let's run the experiment
            var experimentSummary = await _experimentExecutor.runAsync();

            // A new random name is drawn only when the executor returns a summary; with a null
            // result the current name stays in the field.
            if (experimentSummary != null)
            {
                randomizeRecordingName();
            }

            await finalizeAsync(regularly: true);
        }

        /// <summary>
        /// Stops duplication and the observer first. The window is ended only on a regular finish
        /// but closed in both cases, and the executor, display and configurator are cleared, which
        /// re-arms both start buttons.
        /// </summary>
        private async Task finalizeAsync(bool regularly)
        {
            await stopDuplicateAsync();

            if (regularly)
            {
                _presentationWindow?.end();
            }
            _presentationWindow?.Close();
            _presentationWindow = null;

            _experimentExecutor = null;
            _presentationDisplay = null;
            _experimentConfig = null;

            setExperimentReady();
        }

        /// <summary>
        /// Writes the capture display onto the duplicator's own options and starts the observer
        /// with the same display before the duplicator begins capturing.
        /// </summary>
        private void startDuplicate()
        {
            // update the capture display
            _duplicator.Options.CaptureDisplay = _presentationDisplay.IdentifierName;

            // force update the adapter data
            var cur_adapter = _duplicator.Options.Adapter;

            _observerControl.startDuplicate(_presentationDisplay);
            _duplicator.StartDuplicating();
        }

        /// <summary>
        /// Stops capture, then awaits the observer's shutdown.
        /// </summary>
        private async Task stopDuplicateAsync()
        {
            _duplicator.StopDuplicating();
            await _observerControl.stopAsync();
        }

        /// <summary>
        /// Each node records to its own file in the run's output directory, named by
        /// Default.getRecordFileName; the path must be set before StartRecording.
        /// </summary>
        public void startRecording(core.project.Node node)
        {
            // build the full path
            var dirPath = _duplicatorOpt.OutputDirectoryPath;
            var fileName = Default.getRecordFileName(node);

            _duplicator.RecordFilePath = System.IO.Path.Join(dirPath, fileName);

            _duplicator.StartRecording();
        }

        public void stopRecording(core.project.Node node)
        {
            _duplicator.StopRecording();
        }

        /// <summary>
        /// Ignored when no executor exists, so abort requests between runs have no effect.
        /// </summary>
        public void pushEvents(params core.presentation.ExperimentEvent[] events)
        {
            _experimentExecutor?.pushEvents(events);
        }

        private void onPrefetchProgress(double progressValue)
        {
        }

        /// <summary>
        /// Recording start disables dry run and turns the run button into a stop, dry-run start
        /// does the reverse, abort shows its message and returns to ready, and finish returns to
        /// ready. Every status, including unrecognized ones, is then forwarded to the observer.
        /// Exceptions are swallowed because in an async void handler they would otherwise escape to
        /// the dispatcher.
        /// </summary>
        private async void onExperimentExecutorStatusChangedAsync(object sender, IExperimentExecutor.Status status)
        {
            try
            {
                if (status is StatusExperimentRecordingStarted)
                {
                    // set ui to running in highlight mode
                    await Dispatcher.InvokeAsync(setExperimentStarted);
                }
                else if (status is StatusExperimentDryRunStarted)
                {
                    // set ui to running in dry run mode
                    await Dispatcher.InvokeAsync(setExperimentStartedDryRun);
                }
                else if (status is StatusExperimentAborted statusAborted)
                {
                    // set ui to finished with error
                    await Dispatcher.InvokeAsync(() =>
                    {
                        setExperimentAborted(statusAborted.msg, statusAborted.msgArgs);
                    });
                }
                else if (status is StatusExperimentFinished)
                {
                    // set ui to finished
                    await Dispatcher.InvokeAsync(setExperimentReady);
                }

                // notify the observer control
                await Dispatcher.InvokeAsync(() => _observerControl.notifyStatusChangeAsync(status)).Task.Unwrap();
            }
            catch
            {
                // do nothing
            }
        }

        private void setExperimentStarted()
        {
            dryRunButton.IsEnabled = false;
            Tr.bind(dryRunButton, ContentControl.ContentProperty, "Dry Run");

            runButton.IsEnabled = true;
            Tr.bind(runButton, ContentControl.ContentProperty, "Stop Recording");

            setExperimentRunning();
        }

        private void setExperimentStartedDryRun()
        {
            runButton.IsEnabled = false;
            Tr.bind(runButton, ContentControl.ContentProperty, "Run Recording");

            dryRunButton.IsEnabled = true;
            Tr.bind(dryRunButton, ContentControl.ContentProperty, "Stop Dry Run");

            setExperimentRunning();
        }

        /// <summary>
        /// Locks the display choice and the participant name for the length of the run; the callers
        /// set the buttons.
        /// </summary>
        private void setExperimentRunning()
        {
            monitorControl.IsEnabled = false;
            nameField.IsEnabled = false;
        }

        private void setExperimentReady()
        {
            runButton.IsEnabled = ApplicationEngine.instance.isLicensed();
            Tr.bind(runButton, ContentControl.ContentProperty, "Run Recording");

            dryRunButton.IsEnabled = true;
            Tr.bind(dryRunButton, ContentControl.ContentProperty, "Dry Run");

            monitorControl.IsEnabled = true;
            nameField.IsEnabled = true;
        }

        /// <summary>
        /// The abort message is translated with its arguments and stays in the status label until
        /// the next run or load clears it.
        /// </summary>
        private void setExperimentAborted(string msg, params object[] args)
        {
            Tr.bind(statusLabel, ContentControl.ContentProperty, msg, args);
            setExperimentReady();
        }
    }
}
