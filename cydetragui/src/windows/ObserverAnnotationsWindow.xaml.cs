/*
 * Keeps a window aligned over the observer render host inside the main window and draws the
 * participant's recent gaze and mouse positions on it. Gaze samples come in on the sensor's event,
 * and mouse samples come in as experiment events queued through notifyStatusChange. Both are
 * buffered in AgingSet instances, with locking where another thread writes. enable starts a
 * polling loop that roughly every 15 ms sends snapshots to the dispatcher, which scales stimulus
 * coordinates by the host width divided by the source display width. disableAsync cancels and
 * awaits that loop, then unsubscribes and blacks out the window. enable does nothing until Loaded
 * has set Owner.
 */
using eyelogic;
using Point2d = eyelogic.Point2d;
using core.presentation;
using core.project;
using core.settings;
using core.util;
using core.vecmath;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using cydetra.gui.design;
using cydetra.gui.presentation;
using cydetra.gui.util;
using Vector = System.Windows.Vector;
using System.Windows.Controls;
using Point = System.Windows.Point;
using Timer = System.Windows.Forms.Timer;
using core.sensors;

namespace cydetra.gui.windows
{
	public partial class ObserverAnnotationsWindow : Window, IDisposable
	{
		// Measured on the Stimulus Display
		private static readonly Vector MOUSE_CURSOR_TIP_OFFSET = new Vector(-4, -4);

		/// <summary>
		/// Gaze circle diameter in stimulus pixels; a 1920-wide source shown 960 wide gives a scale
		/// of 0.5 and a 25-pixel circle.
		/// </summary>
		private const double DEFAULT_DIAMETER = 50d;
		/// <summary>
		/// Passed to the trace buffers as their span, so the gaze trace and the mouse trace cover
		/// different time windows.
		/// </summary>
		private static readonly DurationUS GAZE_TRACE_LENGTH = (DurationUS)TimeSpan.FromMilliseconds(150);
		private static readonly DurationUS MOUSE_TRACE_LENGTH = (DurationUS)TimeSpan.FromMilliseconds(200);
		private static readonly TimeSpan UI_UPDATE_TIMEOUT = TimeSpan.FromMilliseconds(15);
		/// <summary>
		/// A click keeps the click cursor up at least this long before updateMousePositionAsync
		/// lets the move cursor return.
		/// </summary>
		private static readonly TimeSpan CLICK_SHOW_DURATION = TimeSpan.FromMilliseconds(70);
        /// <summary>
        /// Transparent while running so the observer view shows through, and black whenever the
        /// overlay is disabled.
        /// </summary>
        private static readonly SolidColorBrush BG_ENABLED = Brushes.Transparent;
        private static readonly SolidColorBrush BG_DISABLED = Brushes.Black;

		/// <summary>
		/// DateTime.MinValue means no click yet, so the elapsed time always exceeds
		/// CLICK_SHOW_DURATION.
		/// </summary>
		private DateTime _lastClick;
		/// <summary>
		/// Render host width divided by source display width; it is 0 while no source display is
		/// set.
		/// </summary>
		private double _scaleFactor;
		/// <summary>
		/// Half the scaled diameter, subtracted from a gaze point so the circle is centered on it.
		/// </summary>
		private Vector _radiusOffset;
		private AgingSet<Point2d> _rawGaze;
		private AgingSet<System.Windows.Point> _rawMouse;
		/// <summary>
		/// Written by callers of notifyStatusChange and drained by the update loop; both sides lock
		/// on the list itself.
		/// </summary>
		private List<ExperimentEvent> _queuedExperimentEvents;
		private DisplaySettings _sourceDisplay;
		private SensorEL _ELSensor;
		private Task _updateTask;
		private CancellationTokenSource _cancelTokenSource;
		private Window _mainWindow;
		private FrameworkElement _observerRenderHost;

		public ObserverAnnotationsWindow(Window mainWindow, ObserverControl observerControl,
            SensorEL sensor)
		{
			InitializeComponent();
			// Frozen objects become read-only, so WPF no longer tracks changes to these shared
			// brushes and sources.
			BG_ENABLED.Freeze();
			BG_DISABLED.Freeze();
			gazeTrace.Stroke.Freeze();
			gazeCursorBackground.Fill.Freeze();
			gazeCursorStroke.Stroke.Freeze();
			mouseTrace.Stroke.Freeze();
			moveCursor.Source.Freeze();
			moveCursor.Source.Freeze();

			_lastClick = DateTime.MinValue;
			_scaleFactor = 0;
			_radiusOffset = new Vector(DEFAULT_DIAMETER / 2, DEFAULT_DIAMETER / 2);
			_rawGaze = new AgingSet<Point2d>(GAZE_TRACE_LENGTH);
			_rawMouse = new AgingSet<System.Windows.Point>(MOUSE_TRACE_LENGTH);
			_queuedExperimentEvents = new List<ExperimentEvent>();
			_ELSensor = sensor;
			_mainWindow = mainWindow;
			_observerRenderHost = observerControl.observerHost;
			// Setup waits for Loaded because placement needs the host's transform to the main
			// window.
			_observerRenderHost.Loaded += onLoaded;
			_observerRenderHost.Unloaded += onUnloaded;
		}

		private void onLoaded(object sender, RoutedEventArgs e)
		{
			// enable checks Owner, so calls made before this point return without starting the
			// loop.
			Owner = _mainWindow;
			_mainWindow.SizeChanged += onSizeOrLocationChange;
			_mainWindow.LocationChanged += onSizeOrLocationChange;
			_observerRenderHost.SizeChanged += onSizeOrLocationChange;
			Visibility = Visibility.Visible;
            // Stays black until the update loop's first pass makes it transparent.
            hideStimulusCapturePane();
            updateSizeOrPosition();
		}

		/// <summary>
		/// Only stops following the main window; a running update loop is not cancelled here.
		/// </summary>
		private void onUnloaded(object sender, RoutedEventArgs e)
		{
			Visibility = Visibility.Hidden;
			_mainWindow.SizeChanged -= onSizeOrLocationChange;
			_mainWindow.LocationChanged -= onSizeOrLocationChange;
			_observerRenderHost.SizeChanged -= onSizeOrLocationChange;
		}

        /// <summary>
        /// While a loop runs, the first close is cancelled so disableAsync can finish. The handler
        /// is then removed so the repeated Close goes through.
        /// </summary>
        private async void onClosing(object sender, CancelEventArgs e)
        {
            if (_updateTask == null) return;
            e.Cancel = true;
            try { await disableAsync(); }
            finally
            {
                Closing -= onClosing;
                Close();
            }
        }

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// When disposing, cancels the loop without awaiting it; a finalizer call only drops the
		/// references.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (_cancelTokenSource != null)
			{
                if (disposing)
                {
                    _cancelTokenSource.Cancel();
                    _cancelTokenSource.Dispose();
                    if (_ELSensor != null)
                        _ELSensor.GazeSampleEvent -= onELSensorGazeSample;
                }
				_cancelTokenSource = null;
			}
			if (_updateTask != null)
			{
                if (disposing && _updateTask.IsCompleted)
                    _updateTask.Dispose();
				_updateTask = null;
			}
		}

		public void enable(DisplaySettings sourceDisplay)
		{
            if (Owner == null) return;
			// Requires a disableAsync between two enable calls.
			Assert.assert(_updateTask == null);
			Assert.assert(_cancelTokenSource == null);
			_lastClick = DateTime.MinValue;
			mouseTrace.Points.Clear();
            gazeTrace.Points.Clear();
			_sourceDisplay = sourceDisplay;
            if (_ELSensor != null)
                _ELSensor.GazeSampleEvent += onELSensorGazeSample;
			// Must exist before the loop starts, because updateObserverAnnotationsAsync reads its
			// token.
			_cancelTokenSource = new CancellationTokenSource();
			_updateTask = updateObserverAnnotationsAsync();
		}

        /// <summary>
        /// The finally block tears everything down even if the awaited loop threw, and does nothing
        /// when no loop is running.
        /// </summary>
        public async Task disableAsync()
        {
            if (_updateTask == null) return;
            Assert.assert(Owner != null);
            try
            {
                Assert.assert(_updateTask != null);
                _cancelTokenSource.Cancel();
                await _updateTask;
            }
            finally
            {
                _updateTask?.Dispose();
                _cancelTokenSource?.Dispose();
                _updateTask = null;
                _cancelTokenSource = null;
                // Unsubscribed only after the loop has ended, so no gaze arrives after the buffers
                // stop being read.
                if (_ELSensor != null)
                    _ELSensor.GazeSampleEvent -= onELSensorGazeSample;
                _sourceDisplay = null;
                disableUI();
            }
        }

        private void disableUI()
        {
            hideStimulusCapturePane();
			hideGazeCursor();
			hideMouseCursors();
		}

        /// <summary>
        /// A finished or aborted experiment stops the overlay, queued events are copied for the
        /// loop, and other statuses are ignored.
        /// </summary>
        public Task notifyStatusChange(IExperimentExecutor.Status status)
        {
            if (status is StatusExperimentFinished || status is StatusExperimentAborted)
                return disableAsync();
            else if (status is StatusExperimentEventQueued eventsQueuedStatus)
                lock (_queuedExperimentEvents)
                    foreach (var evt in eventsQueuedStatus.queuedEvents)
                        _queuedExperimentEvents.Add(evt);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Runs on the sensor's thread; the lock pairs with getCurrentGazePoints.
        /// </summary>
        private void onELSensorGazeSample(object sensor, GazeSample sample)
        {
            lock(_rawGaze)
                _rawGaze.add(sample.porFiltered);
        }

        /// <summary>
        /// Aligns the window once, then repeats a pass: transparent background, mouse trace, queued
        /// events, gaze. Mouse samples from a pass's events are therefore drawn on the next pass.
        /// </summary>
        private async Task updateObserverAnnotationsAsync()
        {
            await dispatchUpdateAsync(updateSizeOrPosition);
            CancellationToken token = _cancelTokenSource.Token;
            while(!token.IsCancellationRequested)
            {
                await dispatchUpdateAsync(showStimulusCapturePane);
                await updateMousePositionAsync(); 
                await handleExperimentEventsAsync();
                await updateGazePositionAsync();
                if (!token.IsCancellationRequested)
                    await Task.Delay(UI_UPDATE_TIMEOUT);
            }
            // Clears the overlay once cancellation ends the loop.
            await dispatchUpdateAsync(disableUI);
        }

        private async Task<int> handleExperimentEventsAsync()
        {
            try
            {
                List<ExperimentEvent> events;
                // Copying and clearing under the lock keeps the notify caller from waiting on
                // dispatcher work.
                lock (_queuedExperimentEvents)
                {
                    events = new List<ExperimentEvent>(_queuedExperimentEvents);
                    _queuedExperimentEvents.Clear();
                }
                foreach (var experimentEvent in events)
                    if (!_cancelTokenSource.Token.IsCancellationRequested)
                        await dispatchUpdateAsync(() => handleExperimentEvent(experimentEvent));
                return events.Count;
            }
            catch
            {
                // Any failure cancels the loop, which exits at its next token check.
                _cancelTokenSource.Cancel();
                return 0;
            }
        }

        private void handleExperimentEvent(ExperimentEvent experimentEvent)
        {
            // Cases are tested in order, so an event matching both mouse patterns is handled as a
            // click.
            switch (experimentEvent)
            {
                case EventOnset _:
                case EventNewNode _:
                    // Entering a calibration node hides the mouse cursors and trace.
                    if (experimentEvent.emittingNode is NodeETCalibration)
                        hideMouseCursors();
                    break;
                case EventMouseClick click:
                    addMousePosition(click.position, click.timestamp, true);
                    break;
                case EventMouse mouse:
                    addMousePosition(mouse.position, mouse.timestamp);
                    break;
            }
        }

		private void addMousePosition(System.Windows.Point newPoint, TimePointUS mouseTimepoint, bool click = false)
		{
			// A click stamps the time and swaps to the click cursor. A plain move shows the move
			// cursor only if no click cursor is showing.
			if (click)
			{
				_lastClick = DateTime.Now;
				clickCursor.Visibility = Visibility.Visible;
				moveCursor.Visibility = Visibility.Hidden;
			}
			else if (clickCursor.Visibility != Visibility.Visible)
				moveCursor.Visibility = Visibility.Visible;
			_rawMouse.add(newPoint, mouseTimepoint);
        }

		private async Task<int> updateMousePositionAsync()
		{
			if (_sourceDisplay == null) return 0;
			try
			{
				List<System.Windows.Point> rawMouseTrace = _rawMouse.get();
				CancellationToken token = _cancelTokenSource.Token;
				// With a click at t, this is false at t+50 ms and true at t+80 ms.
				bool showMoveMouse = CLICK_SHOW_DURATION < DateTime.Now - _lastClick;
				if (0 < rawMouseTrace.Count && !token.IsCancellationRequested)
					await dispatchUpdateAsync(() => renderMouseTrace(rawMouseTrace, showMoveMouse));
				return rawMouseTrace.Count;
			}
			catch
			{
				_cancelTokenSource.Cancel();
				return 0;
			}
		}

		/// <summary>
		/// Scales every buffered point by _scaleFactor and puts the cursor images at the last one.
		/// The caller guarantees a non-empty list, so the default position is never used.
		/// </summary>
		private void renderMouseTrace(List<System.Windows.Point> rawMouseTrace,
			bool showMoveMouse)
		{
			mouseTrace.Points.Clear();
			System.Windows.Point cursorPos = default;
			foreach(System.Windows.Point rawPoint in rawMouseTrace)
            {
				cursorPos = rawPoint.scale(_scaleFactor);
				mouseTrace.Points.Add(cursorPos);
            }

			if (showMoveMouse)
				showMoveMouseCursor();
            // The offset lines the cursor image's tip up with the point, as measured on the
            // stimulus display.
            clickCursor.setPositionOnCanvas(cursorPos + MOUSE_CURSOR_TIP_OFFSET);
            moveCursor.setPositionOnCanvas(cursorPos + MOUSE_CURSOR_TIP_OFFSET);
        }

        private async Task<int> updateGazePositionAsync()
        {
			try
			{
				// No source display check is needed here; updateGazePosition returns early without
				// one.
				List<Point2d> gazePoints = getCurrentGazePoints();
				CancellationToken token = _cancelTokenSource.Token;
				if (!token.IsCancellationRequested && 0 < gazePoints.Count)
					await dispatchUpdateAsync(() => updateGazePosition(gazePoints));
				return gazePoints.Count;
			}
			catch
			{
				_cancelTokenSource.Cancel();
				return 0;
			}
		}

		private void onSizeOrLocationChange(object sender, EventArgs e)
		{
			updateSizeOrPosition();
		}

		/// <summary>
		/// Places the window at the main window's top-left plus the host's offset inside it, sizes
		/// it to the host, then rescales and redraws the gaze. Any exception stops the update at
		/// that step.
		/// </summary>
		private void updateSizeOrPosition()
		{
			try
			{
				Point mainWindowLocation = (Point)_mainWindow.getLocationAndBoundary().getTopLeft();
				Vector renderHostOffset = (Vector)_observerRenderHost.TransformToAncestor(_mainWindow).Transform(new Point(0, 0));
				Point position = mainWindowLocation + renderHostOffset;
				Left = position.X;
				Top = position.Y;
				Width = _observerRenderHost.ActualWidth;
				Height = _observerRenderHost.ActualHeight;
				updateGazeSize();
				updateGazePosition(getCurrentGazePoints());
			}
			catch (Exception) { }
		}

		private void updateGazeSize()
		{
			if (_sourceDisplay != null)
			{
				// A host 960 wide over a 1920-wide source gives 0.5.
				_scaleFactor = _observerRenderHost.ActualWidth / _sourceDisplay.Bounds.Width;
				double diameter = DEFAULT_DIAMETER * _scaleFactor;
				_radiusOffset.X = diameter / 2;
				_radiusOffset.Y = diameter / 2;
				gazeCursorBackground.Width = diameter;
				gazeCursorBackground.Height = diameter;
				gazeCursorStroke.Width = diameter;
				gazeCursorStroke.Height = diameter;
			}
			else
				_scaleFactor = 0;
		}

		private List<Point2d> getCurrentGazePoints()
		{
			List<Point2d> gazePoints;
			lock (_rawGaze) { gazePoints = _rawGaze.get(); }
			return gazePoints;
		}

		private void updateGazePosition(List<Point2d> gazePoints)
		{
			gazeTrace.Points.Clear();
			if (gazePoints == null || gazePoints.Count == 0)
				return;
			if (_sourceDisplay == null)
				return;
			// Computed locally so gaze stays correct even if updateGazeSize has not run since the
			// source display was set.
			double scaleFactor = _observerRenderHost.ActualWidth / _sourceDisplay.Bounds.Width;
			Point? gazePoint = null;
            foreach (Point2d gaze in gazePoints)
			{
				// A coordinate of double.MinValue marks a sample without gaze. Given points A then
				// invalid, A is added but the cursor is hidden, which also clears the trace.
				if (gaze.x != double.MinValue && gaze.y != double.MinValue)
				{
					Point rawPoint = new Point(gaze.x, gaze.y);
					gazePoint = rawPoint.scale(scaleFactor);
					gazeTrace.Points.Add(gazePoint.Value);
				}
				else
					gazePoint = null;
			}
			if (gazePoint != null)
			{
				showGazeCursor();
				gazeCursorBackground.setPositionOnCanvas(gazePoint.Value - _radiusOffset);
				gazeCursorStroke.setPositionOnCanvas(gazePoint.Value - _radiusOffset);
			}
			else
				hideGazeCursor();
		}

		/// <summary>
		/// Background priority ranks below input and rendering, so overlay updates yield to the
		/// main UI; the returned operation can be awaited.
		/// </summary>
		private System.Windows.Threading.DispatcherOperation dispatchUpdateAsync(Action action) => 
			Dispatcher.InvokeAsync(action, System.Windows.Threading.DispatcherPriority.Background);

		private void showStimulusCapturePane()
		{
			Background = BG_ENABLED;
		}

		private void hideStimulusCapturePane()
		{
			Background = BG_DISABLED;
		}

		private void showGazeCursor()
		{
			// Skips the property sets when already visible, since this is called on every gaze
			// update.
			if (gazeCursorBackground.Visibility != Visibility.Visible)
			{
				gazeCursorBackground.Visibility = Visibility.Visible;
				gazeCursorStroke.Visibility = Visibility.Visible;
				gazeTrace.Visibility = Visibility.Visible;
			}
		}

		private void hideGazeCursor()
		{
			gazeTrace.Points.Clear();
			gazeCursorBackground.Visibility = Visibility.Hidden;
			gazeCursorStroke.Visibility = Visibility.Hidden;
			gazeTrace.Visibility = Visibility.Hidden;
		}

		private void showMoveMouseCursor()
		{
			// Ends the click display only when the click cursor is up, restoring the move cursor.
			if (clickCursor.Visibility == Visibility.Visible)
			{
				moveCursor.Visibility = Visibility.Visible;
				clickCursor.Visibility = Visibility.Hidden;
			}
		}

		private void hideMouseCursors()
		{
			mouseTrace.Points.Clear();
			clickCursor.Visibility = Visibility.Hidden;
			moveCursor.Visibility = Visibility.Hidden;
		}
	}
}
