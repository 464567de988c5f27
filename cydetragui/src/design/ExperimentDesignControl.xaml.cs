/*
 * Hosts the experiment graph editor: it connects an ExperimentSetup to a GraphEditorControl,
 * builds the add-node buttons and the context menu from the setup's used sensors, and routes the
 * shared CydeTra commands to graph and history operations. These commands are save, copy,
 * paste, delete, undo, redo, arrows, zoom and enter. setExperimentSetup is the single place where
 * a setup is swapped: the old one is serialized, unsubscribed and the control reset before the new
 * one is subscribed. Edits that must undo as one step are wrapped in startSequence/closeSequence
 * on the change capture's history, while renames push their own entry. Keyboard focus is pulled
 * back to the control so that routed commands keep arriving.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using core.design;
using core.diagnostics;
using core.input;
using core.project;
using core.util;
using cydetra.gui.controls;
using cydetra.gui.project;
using cydetra.gui.util;
using cydetra.localization;

namespace cydetra.gui.design
{
    public partial class ExperimentDesignControl : ILCommandHandlerUserControl
    {
        /// <summary>
        /// Raised with the editing version of a stimulus node when the user asks to open it in the
        /// stimulus designer; the empty delegate lets it be invoked without a null check.
        /// </summary>
        public event EventHandler<Node> SwitchToStimulusDesignEvent = delegate { };

        private Project _project;
        private ExperimentSetup _experiment;
        private GraphEditorControl _graph;
        /// <summary>
        /// Keyboard-navigable list of the add-node buttons; while it has a selection, Up, Down and
        /// Enter act on it instead of on the graph.
        /// </summary>
        private NodeButtonHandler _nodeButtons;
        private ContextMenu _buttonsContextMenu;
        private List<EventRow> _eventControls;
        private Button _addEventButton;
        /// <summary>
        /// Graph element last copied; paste looks its node up again by nodeID, and the field is
        /// cleared when that node is deleted or no longer found.
        /// </summary>
        private GraphEditorNode _copyElement;
        /// <summary>
        /// Owns the undo/redo history; the same history object is handed to the graph editor, so
        /// graph moves and edits made here share one stack.
        /// </summary>
        private ExperimentDesignChangeCapture _experimentDesignChangeCapture;

        public ExperimentDesignControl()
        {
            InitializeComponent();

            _experimentDesignChangeCapture = new ExperimentDesignChangeCapture();

            _nodeButtons = new NodeButtonHandler();
            _buttonsContextMenu = new ContextMenu();
            _eventControls = new List<EventRow>();

            _addEventButton = new Button();
            _addEventButton.Content = "+";
            _addEventButton.Click += onAddEventButtonClick;

            // The graph gets a 100000 by 100000 area and the shared history.
            _graph = new GraphEditorControl(100000, 100000, _experimentDesignChangeCapture.history);
            // Right-click on the graph shows the add-node menu that initializeNodeButtons
            // rebuilds.
            _graph.ContextMenu = _buttonsContextMenu;
            _graph.NodeActivated += onGraphEditorNodeActivated;
            // Selecting a node (NodeSelected) opens the stimulus designer, while activation
            // (NodeActivated) only updates the label, the designer buttons and the settings panel.
            _graph.NodeSelected += onOpenDesigner;

            graphCanvas.Items.Add(_graph);

            nodeSettings.NameChanged += onSettingsNameChanged;

            // On application exit the setup is detached through setExperimentSetup(null), which
            // serializes it first.
            Application.Current.Exit += onApplicationExit;
        }

        private void onFocusChangeReset(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                if (!_buttonsContextMenu.IsOpen)
                {
                    Focus();
                }
            }
        }

        /// <summary>
        /// Keeps keyboard focus on the control while it is visible, so routed commands such as the
        /// arrow keys reach its handlers. Focus is taken back and the loss marked handled only when
        /// focus is not within the control and the add menu is closed, since the open menu needs
        /// focus for its own navigation. When the control is hidden, the button selection is
        /// dropped instead.
        /// </summary>
        private void onPreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (IsVisible)
            {
                if (!IsKeyboardFocusWithin)
                {
                    if (!_buttonsContextMenu.IsOpen)
                    {
                        Focus();
                        e.Handled = true;
                    }
                }
            }
            else
            {
                _nodeButtons.resetSelection();
            }
        }

        /// <summary>
        /// Clears the active node, the pan and zoom, the undo history and the copy source, so
        /// nothing recorded against one setup can act on the next.
        /// </summary>
        public void resetControl()
        {
            _graph.resetActiveNode();
            graphCanvas.resetControl();

            _experimentDesignChangeCapture.reset();
            _copyElement = null;
        }

        /// <summary>
        /// Drops the copy source when its node is deleted, which turns paste off through
        /// onCanExecute instead of leaving it pointing at a removed node.
        /// </summary>
        private void onExperimentGraphChanged(object sender, ExperimentSetup.GraphUpdateArgs args)
        {
            if (args is ExperimentSetup.NodeDeletedArgs nodeDeletedArgs)
            {
                if (_copyElement?.nodeID == nodeDeletedArgs.node.id)
                {
                    _copyElement = null;
                }
            }
        }

        public void setExperimentSetup(ExperimentSetup experiment)
        {
            if (_experiment != null)
            {
                // The outgoing setup is saved and its delayed delete finished, and only then are
                // all three handlers detached, so it can no longer drive the graph or the copy
                // state.
                _experiment.serialize();

                _experiment.finishDelayedNodeDelete();
                _experiment.SensorsChanged -= onUsedSensorsChanged;
                _experiment.GraphChanged -= _graph.onGraphChanged;
                _experiment.GraphChanged -= onExperimentGraphChanged;
                resetControl();
            }

            _experiment = experiment;

            // The graph and change capture are pointed at the new setup even when it is null,
            // which is how passing null empties the editor.
            _graph.updateGraph(experiment);
            _experimentDesignChangeCapture.setExperiment(experiment);

            if (_experiment != null)
            {
                _experiment.SensorsChanged += onUsedSensorsChanged;
                _experiment.GraphChanged += _graph.onGraphChanged;
                _experiment.GraphChanged += onExperimentGraphChanged;

                // The version label is bound only when a setup is present.
                Tr.bind(versionBox, ContentProperty, "Experiment version: {0}", experiment.version);
            }
        }

        public void onProjectSelected(object sender, Project project)
        {
            Logging.info(this, LogTag.design, "");
            _project = project;
            // Invoke runs the swap synchronously on the control's dispatcher because
            // setExperimentSetup touches WPF elements; a null project detaches the current setup.
            Dispatcher.Invoke(() =>
            {
                setExperimentSetup(_project?.getLatestSetup());
            });
        }

        private void onLoaded(object sender, RoutedEventArgs e)
        {
            Logging.info(this, LogTag.design, "");
            // Buttons are rebuilt on every load as well as whenever the used sensors change.
            initializeNodeButtons();
        }

        private void onUnloaded(object sender, RoutedEventArgs e)
        {
            Logging.info(this, LogTag.design, "");
            // Unloading saves the current setup, if any.
            _experiment?.serialize();
        }

        private void onApplicationExit(object sender, ExitEventArgs e)
        {
            Logging.info(this, LogTag.design, "");
            setExperimentSetup(null);
        }

        private void onUsedSensorsChanged(object sender, EventArgs empty)
        {
            initializeNodeButtons();
        }

        /// <summary>
        /// Rebuilds the panel, the context menu and the keyboard button list together, so all three
        /// stay in the same order; with no setup they stay empty. Stimulus comes first and
        /// randomizer second, so index 0 (what Insert selects) is the stimulus button, followed by
        /// one button per node name of each used sensor.
        /// </summary>
        private void initializeNodeButtons()
        {
            availableNodePanel.Children.Clear();
            _buttonsContextMenu.Items.Clear();
            _nodeButtons.clear();

            if (_experiment == null)
            {
                return;
            }

            var stimulusElement = new GraphEditorGenericNode()
            {
                nodeName = "Stimulus",
                iconUri = new Uri("/res/stimulus3_black-30px30px.png", UriKind.Relative),
            };
            Tr.bind(stimulusElement, ToolTipProperty, "Add Stimulus Node");

            addNodeButton(stimulusElement, CydeTraCommands.addNewStimulus);

            var randomizerElement = new GraphEditorRandomizerNode()
            {
                nodeName = "Randomizer",
                iconUri = new Uri("/res/randomizer_black-30px30px.png", UriKind.Relative),
            };
            Tr.bind(randomizerElement, ToolTipProperty, "Add Randomizer Node");

            addNodeButton(randomizerElement, CydeTraCommands.addNewRandomizer);

            int numSensors = _experiment.getNumUsedSensors();
            for (int s = 0; s < numSensors; ++s)
            {
                var sensor_i = _experiment.getUsedSensor(s);
                var num_var_i = sensor_i.GetNodeNames();
                for (var v = 0; v < num_var_i.Length; v++)
                {
                    var calibrationVarElement = new GraphEditorGenericNode()
                    {
                        nodeName = num_var_i[v],
                        iconUri = new Uri("/res/calibration2_black-30px30px.png", UriKind.Relative),
                    };
                    Tr.bind(calibrationVarElement, ToolTipProperty, "Add Sensor Node");
                    calibrationVarElement.init(false, false);

                    // The for variable v is shared by all iterations, so it is copied into a
                    // per-iteration local; otherwise, with two node names, both buttons would call
                    // CreateNodeByIndex(2).
                    int nodeIndex_ij = v;

                    // Sensor buttons pass a generator as the command parameter; stimulus and
                    // randomizer pass null because their handlers build the node themselves.
                    addNodeButton(calibrationVarElement, CydeTraCommands.addNewCalibration, () =>
                    {
                        return sensor_i.CreateNodeByIndex(nodeIndex_ij);
                    });
                }
            }
        }

        /// <summary>
        /// Wires one element to the same command three ways: keyboard selection through
        /// _nodeButtons, left mouse-up on the element in the panel, and a context menu entry. The
        /// generator travels as the command parameter and onAddNewCalibration reads it back as
        /// Func&lt;Node&gt;; this control is the target so the command reaches its own handlers.
        /// </summary>
        private void addNodeButton(GraphEditorNode nodeElement, System.Windows.Input.RoutedCommand command, Func<Node> generator = null)
        {
            _nodeButtons.add(nodeElement, () =>
            {
                command.Execute(generator, this);
            });

            nodeElement.NodeMouseUp += (object sender, MouseButtonEventArgs e) =>
            {
                if (e.ChangedButton == MouseButton.Left)
                {
                    command.Execute(generator, this);
                }
            };

            availableNodePanel.Children.Add(nodeElement);

            var image = new Image();
            image.Source = new BitmapImage(nodeElement.iconUri);
            MenuItem menuItem = new MenuItem
            {
                Header = "Add " + nodeElement.nodeName,
                Icon = image,
                Command = command,
                CommandParameter = generator,
                CommandTarget = this
            };
            _buttonsContextMenu.Items.Add(menuItem);
        }

        /// <summary>
        /// Picks a free diagonal slot for a new node, slot k lying at (10k, 10k). A node blocks a
        /// slot only if X equals Y, X is a multiple of 10 and 0 &lt;= X &lt; 10 * node count.
        /// Example: three nodes at (0,0), (10,10) and (250,40) give taken = [true, true, false], so
        /// the result is (20,20). A node dragged off its slot frees it.
        /// </summary>
        private Point findInitPosition()
        {
            var numNodes = _experiment.nodes.Count;
            var taken = new bool[numNodes];
            foreach (var node in _experiment.nodes)
            {
                if ((node.renderPosition.X == node.renderPosition.Y) &&
                    (node.renderPosition.X % 10 == 0) &&
                    (node.renderPosition.X >= 0) &&
                    (node.renderPosition.X < 10 * numNodes))
                {
                    // The range check above keeps this index inside the array, which is sized by
                    // the node count.
                    taken[(int)(node.renderPosition.X / 10.0)] = true;
                }
            }

            var initPos = Array.IndexOf(taken, false);
            Assert.assert(initPos != -1);
            return new Point(10.0 * initPos, 10.0 * initPos);
        }

        /// <summary>
        /// A null element means no active node, so the label is cleared, both designer buttons are
        /// disabled and the settings panel is hidden.
        /// </summary>
        private void onGraphEditorNodeActivated(object sender, GraphEditorNode uiElement)
        {
            if (uiElement == null)
            {
                nodeNameLabel.Content = "";
                ExperimentDesigner.IsEnabled = false;
                StimulusDesigner.IsEnabled = false;
                nodeSettings.Visibility = Visibility.Collapsed;
                return;
            }

            nodeNameLabel.Content = uiElement.nodeName;
            ExperimentDesigner.IsEnabled = uiElement is GraphEditorStimulusNode;
            // Both designer buttons are enabled only for stimulus nodes.
            StimulusDesigner.IsEnabled = uiElement is GraphEditorStimulusNode;

            Node node = _experiment.getNode(uiElement.nodeID).getVersion(Node.For.Design);
            // Settings are shown only for an editable element whose node has an editing version.
            if ((node != null) && uiElement.isEditable)
            {
                nodeSettings.update(node);
                nodeSettings.Visibility = Visibility.Visible;
            }
            else
            {
                nodeSettings.Visibility = Visibility.Collapsed;
            }

            // Returns keyboard focus to the control after a click on the graph so that command
            // keys keep working.
            Focus();
        }

        private void onAddEventButtonClick(object sender, RoutedEventArgs e)
        {
        }

        public void deleteEvent(EventRow eventRow)
        {
        }

        /// <summary>
        /// Non-stimulus and null nodes are ignored, so the button, graph selection and Enter can
        /// all call this unconditionally.
        /// </summary>
        private void openStimulusDesigner(GraphEditorNode uiNode)
        {
            if ((uiNode != null) && (uiNode is GraphEditorStimulusNode))
            {
                var node = _experiment.getNode(uiNode.nodeID).getVersion(Node.For.Design);
                // This should always be true since we should only be able to activate the stimulus node to bring up the stimulus designer!
                Assert.assert(node != null);
                SwitchToStimulusDesignEvent(this, node);
            }
        }

        private void onStimulusDesignerClicked(object sender, RoutedEventArgs e)
        {
            openStimulusDesigner(_graph.activeNode);
        }

        private void onOpenDesigner(object sender, GraphEditorNode uiElement)
        {
            openStimulusDesigner(uiElement);
        }

        /// <summary>
        /// Renames the active node from the settings panel and records an undo entry. The
        /// comparison is made against the node's name, while the undo value comes from the UI
        /// element's nodeName. Both closures capture the Node object and the two names, so undo and
        /// redo replay setNodeName with the fixed values even after the selection has changed.
        /// </summary>
        private void onSettingsNameChanged(object sender, string newName)
        {
            // Do not change nodes or add anything to the undo/redo stack unless it is actually an experiment setup node that we are editing!
            if (_experiment == null)
            {
                return;
            }

            // Leave after the above condition to avoid reporting a null pointer exception!
            if (_graph.activeNode == null)
            {
                return;
            }

            Node activeNode = _experiment.getNode(_graph.activeNode.nodeID).getVersion(Node.For.Design);
            if ((activeNode == null) || (activeNode.name == newName))
            {
                return;
            }

            var oldName = _graph.activeNode.nodeName;

            setNodeName(activeNode, newName);

            _experimentDesignChangeCapture.history.insert(new StimulusDesignHistoryEntry(
                () => { setNodeName(activeNode, oldName); },
                () => { setNodeName(activeNode, newName); })
            );
        }

        /// <summary>
        /// Applies a name to the node and to its graph element; touch marks the setup modified,
        /// which is what enables save in onCanExecute.
        /// </summary>
        private void setNodeName(Node node, string newName)
        {
            node.name = newName;
            _experiment.touch();

            var uiElement = _graph.getUIElement(node);
            Assert.assert(uiElement != null);
            uiElement.nodeName = newName;

            // The label and settings panel are refreshed only when the renamed node is the active
            // one, since undo or redo may run while another node is selected.
            if (_graph.activeNode?.nodeID == node.id)
            {
                nodeNameLabel.Content = newName;
                nodeSettings.updateNodeName(newName);
            }
        }

        /// <summary>
        /// Marking the event handled stops the routing here. Delete is always enabled because
        /// onDelete checks for a removable active node itself, and Enter needs an active node or a
        /// button selection.
        /// </summary>
        protected override void onCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Command == CydeTraCommands.save)
            {
                e.CanExecute = (_experiment != null) && _experiment.touched;
            }
            else if (e.Command == CydeTraCommands.clearFocus)
            {
                e.CanExecute = true;
            }
            else if (e.Command == CydeTraCommands.copy)
            {
                e.CanExecute = _graph.activeNode != null;
            }
            else if (e.Command == CydeTraCommands.paste)
            {
                e.CanExecute = _copyElement != null;
            }
            else if (e.Command == CydeTraCommands.delete)
            {
                e.CanExecute = true;
            }
            else if (e.Command == CydeTraCommands.undo)
            {
                e.CanExecute = _experimentDesignChangeCapture.history.canUndo;
            }
            else if (e.Command == CydeTraCommands.redo)
            {
                e.CanExecute = _experimentDesignChangeCapture.history.canRedo;
            }
            else if (e.Command == CydeTraCommands.enter)
            {
                e.CanExecute = (_graph.activeNode != null) || _nodeButtons.hasSelection;
            }
            else if (e.Command == CydeTraCommands.browseForward)
            {
                e.CanExecute = true;
            }
            else if (e.Command == CydeTraCommands.browseBack)
            {
                e.CanExecute = true;
            }
            else
            {
                e.CanExecute = true;
            }

            e.Handled = true;
        }

        protected override void onSave(object sender, ExecutedRoutedEventArgs e)
        {
            // Explicit save; serialize is also called on unload, exit and setup swap.
            _experiment?.serialize(); // save explicitly clicked by the user!
        }

        /// <summary>
        /// Start and End nodes cannot be copied; trying to copy one also clears the previous copy
        /// source, which disables paste.
        /// </summary>
        protected override void onCopy(object sender, ExecutedRoutedEventArgs e)
        {
            var node = _experiment.getNode(_graph.activeNode.nodeID);
            if (!(node is NodeStart) && !(node is NodeEnd))
            {
                _copyElement = _graph.activeNode;
            }
            else
            {
                _copyElement = null;
            }
        }

        /// <summary>
        /// If the node is gone since it was copied, the source is cleared instead of pasting.
        /// Otherwise the copy is placed at a free diagonal slot, and the sequence makes everything
        /// copyNode records undo as one step.
        /// </summary>
        protected override void onPaste(object sender, ExecutedRoutedEventArgs e)
        {
            Assert.assert(_copyElement != null);

            var node = _experiment.getNode(_copyElement.nodeID);
            if (node == null)
            {
                _copyElement = null;
                return;
            }

            _experimentDesignChangeCapture.history.startSequence();
            _experiment.copyNode(node, findInitPosition());
            _experimentDesignChangeCapture.history.closeSequence();
        }

        protected override void onInsert(object sender, ExecutedRoutedEventArgs e)
        {
            // Selects the first add button (stimulus) to start keyboard navigation; Up and Down
            // then move the selection and Enter executes it.
            _nodeButtons.select(0);
        }

        protected override void onAddNewStimulus(object sender, ExecutedRoutedEventArgs e)
        {
            var node = new VersionedNodeStimulus("Stimulus", _experiment.project);
            // New nodes get a free diagonal slot before being added to the setup.
            node.renderPosition = findInitPosition();

            _experiment.addNode(node);
        }

        protected override void onAddNewCalibration(object sender, ExecutedRoutedEventArgs e)
        {
            // The parameter is the generator attached in addNodeButton; a generator that returns
            // null adds nothing.
            var nodeGen = e.Parameter as Func<Node>;
            Assert.assert(nodeGen != null);

            var node = nodeGen();
            if (node != null)
            {
                node.renderPosition = findInitPosition();

                _experiment.addNode(node);
            }
        }

        protected override void onAddNewRandomizer(object sender, ExecutedRoutedEventArgs e)
        {
            var node = new NodeRandomizer();
            node.renderPosition = findInitPosition();

            _experiment.addNode(node);
        }

        protected override void onDelete(object sender, ExecutedRoutedEventArgs e)
        {
            // Non-removable or absent active nodes are ignored; the sequence makes everything
            // removeNode records undo as one step.
            if ((_graph.activeNode != null) && _graph.activeNode.isRemovable)
            {
                _experimentDesignChangeCapture.history.startSequence();
                var node = _experiment.getNode(_graph.activeNode.nodeID);

                _experiment.removeNode(node);
                _experimentDesignChangeCapture.history.closeSequence();
            }
        }

        protected override void onUndo(object sender, ExecutedRoutedEventArgs e)
        {
            _experimentDesignChangeCapture.undo();
        }

        protected override void onRedo(object sender, ExecutedRoutedEventArgs e)
        {
            _experimentDesignChangeCapture.redo();
        }

        /// <summary>
        /// With a button selection, Up and Down move that selection; otherwise they shift the
        /// active node by 100 units. Left and Right only move nodes and do nothing while a button
        /// is selected.
        /// </summary>
        protected override void onMoveUp(object sender, ExecutedRoutedEventArgs e)
        {
            Assert.assert(!_buttonsContextMenu.IsOpen);
            if (_nodeButtons.hasSelection)
            {
                _nodeButtons.selectPrev();
            }
            else if (_graph.activeNode != null)
            {
                _graph.moveNodeElement(_graph.activeNode, new Vector(0.0, -100.0));
            }
        }

        protected override void onMoveDown(object sender, ExecutedRoutedEventArgs e)
        {
            Assert.assert(!_buttonsContextMenu.IsOpen);
            if (_nodeButtons.hasSelection)
            {
                _nodeButtons.selectNext();
            }
            else if (_graph.activeNode != null)
            {
                _graph.moveNodeElement(_graph.activeNode, new Vector(0.0, 100.0));
            }
        }

        protected override void onMoveLeft(object sender, ExecutedRoutedEventArgs e)
        {
            Assert.assert(!_buttonsContextMenu.IsOpen);
            if (!_nodeButtons.hasSelection && (_graph.activeNode != null))
            {
                _graph.moveNodeElement(_graph.activeNode, new Vector(-100.0, 0.0));
            }
        }

        protected override void onMoveRight(object sender, ExecutedRoutedEventArgs e)
        {
            Assert.assert(!_buttonsContextMenu.IsOpen);
            if (!_nodeButtons.hasSelection && (_graph.activeNode != null))
            {
                _graph.moveNodeElement(_graph.activeNode, new Vector(100.0, 0.0));
            }
        }

        protected override void onMoveFocusUp(object sender, ExecutedRoutedEventArgs e)
        {
            // The pan vector points opposite to the key, e.g. focus up passes (0, 120); each step
            // is 120 units.
            graphCanvas.move(new Vector(0.0, 120.0));
        }

        protected override void onMoveFocusDown(object sender, ExecutedRoutedEventArgs e)
        {
            graphCanvas.move(new Vector(0.0, -120.0));
        }

        protected override void onMoveFocusLeft(object sender, ExecutedRoutedEventArgs e)
        {
            graphCanvas.move(new Vector(120.0, 0.0));
        }

        protected override void onMoveFocusRight(object sender, ExecutedRoutedEventArgs e)
        {
            graphCanvas.move(new Vector(-120.0, 0.0));
        }

        protected override void onZoomIn(object sender, ExecutedRoutedEventArgs e)
        {
            // Zooms one step around the canvas center: for an 800 by 600 canvas the pivot is (400,
            // 300).
            Point center = new Point(graphCanvas.ActualWidth * 0.5, graphCanvas.ActualHeight * 0.5);
            graphCanvas.zoom(1, center);
        }

        protected override void onZoomOut(object sender, ExecutedRoutedEventArgs e)
        {
            Point center = new Point(graphCanvas.ActualWidth * 0.5, graphCanvas.ActualHeight * 0.5);
            graphCanvas.zoom(-1, center);
        }

        protected override void onResetView(object sender, ExecutedRoutedEventArgs e)
        {
            // Restores both zoom and translation to their defaults.
            graphCanvas.resetZoom();
            graphCanvas.resetTranslation();
        }

        protected override void onClearFocus(object sender, ExecutedRoutedEventArgs e)
        {
            // The first press clears a button selection; only when none exists and the control
            // itself holds keyboard focus is the active node cleared. Focus is always taken
            // afterwards.
            if (_nodeButtons.hasSelection)
            {
                _nodeButtons.resetSelection();
            }
            else if (IsKeyboardFocused)
            {
                _graph.resetActiveNode();
            }

            Focus();
        }

        protected override void onEnter(object sender, ExecutedRoutedEventArgs e)
        {
            // Enter runs the selected button's command and then clears the selection; otherwise it
            // opens the designer for the active node, which does nothing unless that node is a
            // stimulus.
            if (_nodeButtons.hasSelection)
            {
                _nodeButtons.executeSelection();
                _nodeButtons.resetSelection();
            }
            else
            {
                openStimulusDesigner(_graph.activeNode);
            }
        }
    }
}
