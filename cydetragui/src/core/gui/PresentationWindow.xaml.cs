/*
 * Shows an experiment's stimulus nodes full-screen on one display and forwards global keyboard,
 * mouse and pane input to an event receiver. The constructor places the window on the display
 * bounds, subscribes to the static InputLogger events and shows the window. initialize then builds
 * one hidden pane per stimulus node on the UI thread, and showNode swaps the visible pane and
 * reports its onset. Panes are looked up by node id in a shared dictionary, so initialize must run
 * before showNode. end closes normally, a close from any other path pushes an abort event, and
 * Dispose detaches from InputLogger.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using core.presentation;
using core.project;
using core.settings;
using core.util;
using cydetra.gui.presentation;
using cydetra.gui.project;
using cydetra.gui.util;
using Point = System.Windows.Point;

namespace core.gui
{
    /// <summary>
    /// Interaction logic for PresentationWindow.xaml
    /// </summary>
    public partial class PresentationWindow : Window, IPresentation, IDisposable
    {
        /// <summary>
        /// Press position kept from mouse down until the matching mouse up; null when no press is
        /// pending.
        /// </summary>
        private Point? _mouseClickPosition;
        private readonly IEventReceiver _eventReceiver;
        private readonly DisplaySettings _presentationDisplay;
        /// <summary>
        /// Pane shown by the last showNode call, hidden when the next one is shown; null before the
        /// first.
        /// </summary>
        private PresentationPane _previousPanel;
        /// <summary>
        /// Panes keyed by node id, filled only by initialize.
        /// </summary>
        private Dictionary<Guid, PresentationPane> _nodesPanels;
        private core.util.InputLogger.HookHandle _inputLoggerHandle;
        /// <summary>
        /// Together these make end and the abort path in onClosing mutually exclusive and one-shot.
        /// </summary>
        private bool _isRegularClose;
        private bool _aborted;

        public Dispatcher dispatcher => Dispatcher;

        public PresentationWindow(DisplaySettings display, IEventReceiver eventReceiver)
        {
            InitializeComponent();
            Left = display.Bounds.Left;
            Top = display.Bounds.Top;
            Width = display.Bounds.Width;
            Height = display.Bounds.Height;
            _eventReceiver = eventReceiver;
            _presentationDisplay = display;
            _previousPanel = null;
            _nodesPanels = new Dictionary<Guid, PresentationPane>();
            // Listening is switched on in initialize and off in end.
            _inputLoggerHandle = new core.util.InputLogger.HookHandle();
            // These are static events, so they hold references to this window until Dispose
            // removes the handlers.
            core.util.InputLogger.KeyDown += onInputKeyboard;
            core.util.InputLogger.MouseMove += onInputMouseMove;
            core.util.InputLogger.MouseDown += onInputMouseDown;
            core.util.InputLogger.MouseUp += onInputMouseUp;
            _isRegularClose = false;
            _aborted = false;
            Show();
        }

        public void initialize(ExperimentSetup experiment)
        {
            // Panes are UI elements, so they are created on the window's dispatcher thread.
            dispatcher?.Invoke(() =>
            {
                _inputLoggerHandle.activateListening(true);
                // The dynamic cast picks the createPanelImpl overload from the node's runtime
                // type, so plain nodes get no pane and versioned nodes are unwrapped first.
                foreach (Node node in experiment.nodes)
                    createPanelImpl((dynamic)node, experiment.nodes.Count);
            }, DispatcherPriority.Normal);
        }

        /* PresentationWindow methods */

        public void end()
        {
            // Returns if already ended or aborted, so repeated calls and calls after another close
            // do nothing.
            if (_isRegularClose || _aborted)
                return;
            // Set before Close so onClosing sees a regular close and pushes no abort event.
            _isRegularClose = true;
            dispatcher?.Invoke(() =>
            {
                _inputLoggerHandle?.activateListening(false);
                this.Hide();
                this.Close();
            });
        }

        /* start of WindowEvent methods */

        private void onLoaded(object sender, RoutedEventArgs e)
        {
            // Maximizing happens after load, once the window has been placed at the display bounds
            // set in the constructor.
            WindowState = WindowState.Maximized;
        }

        private void onUnloaded(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Normal;
        }

        private void onClosing(object sender, CancelEventArgs e)
        {
            // Any close not started by end is reported once to the receiver as an aborted
            // finalize; Dispose runs on every close.
            if (!_isRegularClose && !_aborted)
            {
                _eventReceiver?.pushEvents(new ExperimentEvent[1]
                {
                    (ExperimentEvent) new EventFinalize(EventFinalize.Manner.Abort)
                });
                _aborted = true;
            }
            Dispose();
        }

        /* end of WindowEvent methods */

        /* start of panel events methods */

        private void createPanelImpl(Node node, int numExperimentNodes) { }
        /// <summary>
        /// Builds the pane from the version meant for presentation, reusing the stimulus overload.
        /// </summary>
        private void createPanelImpl(VersionedNodeStimulus node, int numExperimentNodes)
        {
            createPanelImpl((NodeStimulus)node.getVersion(Node.For.Presentation), numExperimentNodes);
        }

        private void createPanelImpl(NodeStimulus node, int numExperimentNodes)
        {
            // The pane is sized to the presentation display before its content is loaded.
            PresentationPane newPanel = new PresentationPane();
            newPanel.updateDisplaySize(_presentationDisplay);
            newPanel.initStimulusContent(node);

            // Every pane stays hidden until showNode picks it.
            newPanel.Visibility = System.Windows.Visibility.Hidden;
            newPanel.QuestionAnsweredEvent += this.onQuestionAnswered;
            newPanel.ImageMarketPositionEvent += onImageMarkerPositioned;
            // Earlier nodes sit on top: with 3 stimulus nodes the panes get z-indices 3, 2 and 1,
            // since the count grows by one per added pane.
            Panel.SetZIndex(newPanel, numExperimentNodes - _nodesPanels.Count);
            Grid.SetColumn(newPanel, 0);
            Grid.SetRow(newPanel, 0);
            mainPanel.Children.Add(newPanel);
            // Dictionary.Add throws on a duplicate key, so each stimulus node id must be unique.
            _nodesPanels.Add(node.id, newPanel);
        }


        private void forceForeground()
        {
            WindowUtils.forceWindowToForeground(this);
        }

        public void showNode(core.project.Node node)
        {
            // Only stimulus nodes have panes; the indexer below throws if the node was never
            // initialized.
            Assert.assert(node is NodeStimulus, "");
            PresentationPane nextPanel = _nodesPanels[node.id];

            dispatcher.Invoke(() =>
            {
                if (_previousPanel != null)
                    _previousPanel.Visibility = System.Windows.Visibility.Hidden;
                // The node's own visibility drives both the pane and the window, so a hidden node
                // hides the whole window; focus is forced only when visible.
                nextPanel.Visibility = node.visibility;
                this.Visibility = node.visibility;
                if (this.Visibility == System.Windows.Visibility.Visible)
                    forceForeground();
                // Playback starts at zero offset each time the node is shown.
                nextPanel.nodePlay(TimeSpan.Zero);
            }, DispatcherPriority.Normal);
            // empurra eventos inseridos depos do update da tela
            dispatcher.Invoke(() =>
            {
                // Input priority ranks below Render, so this runs only after the pane switch above
                // has been laid out and drawn, and the onset event follows the visible change.
                _eventReceiver.pushEvents(new EventOnset(node));
            }, DispatcherPriority.Input);

            // Updated after both dispatcher calls have returned.
            _previousPanel = nextPanel;
        }
        /* end of panel events methods */

        /* start of keyboard and mouse events methods */

        private void onInputKeyboard(object a, core.util.InputLogger.KeyDownArgs e)
        {
            // Only one modifier is reported: Ctrl wins over Shift, so Ctrl+Shift+A is sent with
            // LeftCtrl; other modifiers give Key.None.
            System.Windows.Input.Key virtScanCode = Key.None;
            if ((System.Windows.Input.Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                virtScanCode = Key.LeftCtrl;
            else if ((System.Windows.Input.Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
                virtScanCode = Key.LeftShift;
            _eventReceiver?.pushEvents(new EventKeyboard(e.key, virtScanCode, e.unicodeChar));
        }

        private void onPreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Swallows Alt+F4 so the window can't be closed with that shortcut.
            if (e.Key == Key.System && e.SystemKey == Key.F4 && Keyboard.Modifiers == ModifierKeys.Alt)
                e.Handled = true;
        }

        private void onInputMouseMove(object a, core.util.InputLogger.MouseMoveArgs e)
        {
            _eventReceiver?.pushEvents(new EventMouse(e.pt));
        }

        private void onInputMouseDown(object a, core.util.InputLogger.MouseClickArgs e)
        {
            // Remembered for the drag check in onInputMouseUp.
            _mouseClickPosition = e.pt;
            _eventReceiver?.pushEvents(new EventMouseClick(e.button, e.clickCount, e.pt));
        }

        private void onInputMouseUp(object a, core.util.InputLogger.MouseClickArgs e)
        {
            // A release at the press point is a plain click and sends nothing more; any other
            // point sends one drag, e.g. press at (10,10) and release at (40,10) gives a drag
            // between them.
            if (_mouseClickPosition != null && _mouseClickPosition != e.pt)
                _eventReceiver?.pushEvents(new EventMouseDrag(_mouseClickPosition.Value, e.pt));
            _mouseClickPosition = null;
        }
        /* end of keyboard and mouse events methods */

        /* start of custom content pane events methods */
        private void onImageMarkerPositioned(object sender, BaseStimulusContentPane.ImageMarkerPositionArgs e)
        {
            // The last flag is true only for markers tagged Delete.
            _eventReceiver?.pushEvents(new EventMarkerPosition(e.relPosition, e.index, e.tag == cydetra.gui.stimulus.ImageElement.MarkerTag.Delete));
        }

        private void onQuestionAnswered(object sender, BaseStimulusContentPane.QuestionAnsweredArgs answerArgs)
        {
            // The answer is stored as a string variable keyed by the question id's text and named
            // by the question name.
            _eventReceiver?.pushEvents(new EventVariable(answerArgs.emittingNode, new StateVariableString(new StateKey { key = answerArgs.questionID.ToString() }, answerArgs.questionName, answerArgs.answer), false));
        }

        /* end of custom content pane events methods */

        // Dispose of the object.
        public void Dispose()
        {
            // The handle is cleared after the first call, so later calls do nothing.
            if (_inputLoggerHandle != null)
            {
                core.util.InputLogger.KeyDown -= onInputKeyboard;
                core.util.InputLogger.MouseMove -= onInputMouseMove;
                core.util.InputLogger.MouseDown -= onInputMouseDown;
                core.util.InputLogger.MouseUp -= onInputMouseUp;
                _inputLoggerHandle.Dispose();
                _inputLoggerHandle = null;
            }
        }
    }
}
