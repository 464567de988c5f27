/*
 * Hosts a WPF canvas that renders an ExperimentSetup graph as node elements joined by Bezier
 * curves, and turns mouse gestures into model edits. updateGraph rebuilds all elements from the
 * model, and onGraphChanged applies each later model change to the canvas. Dragging a node snaps
 * it to other nodes' centers, can drop it into or pull it out of a randomizer container, and
 * records a MoveHistoryEntry for undo. Dragging from a connector draws a temporary curve that
 * becomes a model connection when released over a compatible node. Curves are drawn only once both
 * end nodes have loaded, because their ends come from the connectors' laid-out positions.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using core.diagnostics;
using core.project;
using core.util;
using cydetra.gui.controls;

namespace cydetra.gui.design
{
    public partial class GraphEditorControl : UserControl
    {
        /// <summary>
        /// Used both as the fixed point handed to TransformToAncestor to get an element's top-left
        /// corner on GraphCanvas, and as the origin the control is placed around.
        /// </summary>
        private readonly Point Origin = new Point(0.0, 0.0);

        /// <summary>
        /// True between onLoaded and onUnloaded; while false, updateGraph only stores the
        /// experiment and builds no elements.
        /// </summary>
        private bool _loadedControl;
        private int _loadedNodes;

        /// <summary>
        /// Snap-info center of the dragged node when the press happened; every move offsets from
        /// this point, so drags do not pile up rounding or snapping.
        /// </summary>
        private Point _initialCenter;
        private Point _clickPosition;
        private int _priorZIndex;
        private GraphEditorNode _draggedNode;
        /// <summary>
        /// Centers of every other top-level node, gathered on mouse down and cleared on mouse up;
        /// the dragged node snaps to these per axis.
        /// </summary>
        private List<double> _otherXs = new List<double>();
        private List<double> _otherYs = new List<double>();
        private const double SNAP_WINDOW = 10;

        /// <summary>
        /// Snap info of the same other nodes, used for hit-testing whether the cursor lies over one
        /// of them or over a randomizer container.
        /// </summary>
        private List<GraphEditorNode.SnapPositionInfo> _otherNodesList = new List<GraphEditorNode.SnapPositionInfo>();
        /// <summary>
        /// Randomizer container the dragged node is currently shrunk into, or was pulled out of.
        /// </summary>
        private GraphEditorRandomizerNode _randomizerNode;
        /// <summary>
        /// True while the dragged node is shown at the shrunk scale, so shrinking and restoring
        /// each run only once per crossing of a container's edge.
        /// </summary>
        private bool _scaled;

        /// <summary>
        /// During a connection drag, the connector that stays fixed, which is the opposite end of
        /// the picked-up line when an existing connection is moved.
        /// </summary>
        private GraphEditorNodeConnector _beginConnector;
        /// <summary>
        /// Compatible connector under the cursor, or null; a non-null value at release is what
        /// creates the model connection.
        /// </summary>
        private GraphEditorNodeConnector _endConnector;
        private BezierCurveConnection _draggedCurve;

        /// <summary>
        /// Half the control's size; model renderPosition values are stored relative to this point,
        /// so a node at renderPosition (0,0) sits at the canvas center.
        /// </summary>
        private readonly Vector _canvasCenterOffset;

        private ExperimentSetup _experiment;
        /// <summary>
        /// Maps each model node id to its element; entries are added and removed together with the
        /// canvas children in addNodeElement and deleteNodeElement.
        /// </summary>
        private Dictionary<Guid, GraphEditorNode> _nodeElementsMap = new Dictionary<Guid, GraphEditorNode>();

        public event EventHandler<GraphEditorNode> NodeActivated;
        public GraphEditorNode activeNode { get; private set; }
        public event EventHandler<GraphEditorNode> NodeSelected;

        /// <summary>
        /// Each end of a rendered connection gets its own instance, but both instances share one
        /// curve; moveInitLocation holds that end's coordinates at the start of a move.
        /// </summary>
        public class ConnectionLine
        {
            public BezierCurveConnection curve;
            public Point moveInitLocation;
        }

        private History _history;

        /// <summary>
        /// Undo and redo both go through moveNodeFromHistory, so they also move attached curves and
        /// write the position back into the model.
        /// </summary>
        private class MoveHistoryEntry : History.Entry
        {
            public GraphEditorControl graph;
            public Guid nodeID;
            public Point prevPosition;
            public Point newPosition;

            override public void undo()
            {
                graph.moveNodeFromHistory(nodeID, prevPosition);
            }

            override public void redo()
            {
                graph.moveNodeFromHistory(nodeID, newPosition);
            }
        }

        /// <summary>
        /// graphHistory is shared with the caller; node moves, drags and connection edits open
        /// sequences and insert entries into it.
        /// </summary>
        public GraphEditorControl(int width, int height, History graphHistory)
        {
            _history = graphHistory;

            Width = width;
            Height = height;

            // Example: width 2000 and height 1000 give an offset of (1000, 500).
            _canvasCenterOffset = new Vector(width / 2.0, height / 2.0);
            // Places the control at minus half its size, the same shift applied to renderPosition
            // values, so model coordinate (0,0) lands at the parent's origin.
            UIElementExtensions.setPositionOnCanvas(this, Origin - _canvasCenterOffset);

            InitializeComponent();

            setBackgroundGridlines();
        }


        /// <summary>
        /// Returns null when no element exists for the node, for example before the control has
        /// loaded.
        /// </summary>
        public GraphEditorNode getUIElement(Node node)
        {
            _nodeElementsMap.TryGetValue(node.id, out GraphEditorNode nodeElement);
            return nodeElement;
        }


        /// <summary>
        /// Only one node is active at a time; passing the current node does nothing, and passing
        /// null clears the selection. NodeActivated fires with the new value, which may be null.
        /// </summary>
        private void activateNode(GraphEditorNode activateNode)
        {
            if (activeNode == activateNode)
                return;

            // The old node's highlight is removed before the reference is replaced, because
            // afterwards it can no longer be reached.
            activeNode?.setDeactivateStyle();

            activeNode = activateNode;
            if (activeNode != null)
            {
                activeNode.setActivateStyle();
                logNodeConnections(activeNode);
            }

            NodeActivated?.Invoke(this, activeNode);
        }

        public void resetActiveNode()
        {
            activateNode(null);
        }

        private void addLock()
        {
        }

        /// <summary>
        /// Builds a 100 by 100 tile holding five vertical and five horizontal lines about 25 units
        /// apart, and tiles it across GraphCanvas with absolute units, so the grid keeps its
        /// spacing whatever the canvas size. Freezing the drawing and the brush makes them
        /// read-only.
        /// </summary>
        private void setBackgroundGridlines()
        {
            var geometry = new GeometryGroup();
            geometry.Children.Add(new LineGeometry(new Point(0, 0), new Point(0, 100)));
            geometry.Children.Add(new LineGeometry(new Point(24.875, 0), new Point(24.875, 100)));
            geometry.Children.Add(new LineGeometry(new Point(49.875, 0), new Point(49.875, 100)));
            geometry.Children.Add(new LineGeometry(new Point(74.875, 0), new Point(74.875, 100)));

            geometry.Children.Add(new LineGeometry(new Point(99.75, 0), new Point(99.75, 100)));


            geometry.Children.Add(new LineGeometry(new Point(0, 0), new Point(100, 0)));

            geometry.Children.Add(new LineGeometry(new Point(0, 24.875), new Point(100, 24.875)));

            geometry.Children.Add(new LineGeometry(new Point(0, 49.875), new Point(100, 49.875)));

            geometry.Children.Add(new LineGeometry(new Point(0, 74.875), new Point(100, 74.875)));

            geometry.Children.Add(new LineGeometry(new Point(0, 99.75), new Point(100, 99.75)));

            GeometryDrawing backgroundSquare = new GeometryDrawing();
            backgroundSquare.Brush = Brushes.Transparent;
            backgroundSquare.Pen = new Pen(Brushes.Black, 0.25);
            backgroundSquare.Geometry = geometry;
            backgroundSquare.Freeze();

            DrawingBrush backgroundBrush = new DrawingBrush();
            backgroundBrush.Drawing = backgroundSquare;
            backgroundBrush.TileMode = TileMode.Tile;
            backgroundBrush.Stretch = Stretch.None;
            backgroundBrush.Viewport = new Rect(0, 0, 100, 100);
            backgroundBrush.ViewportUnits = BrushMappingMode.Absolute;
            backgroundBrush.Freeze();

            GraphCanvas.Background = backgroundBrush;
        }

        private void logNodeConnections(GraphEditorNode nodeElement)
        {
            var node = _experiment.getNode(nodeElement.nodeID);
            var incomingConnection = _experiment.getIncomingConnection(node);
            var outgoingConnection = _experiment.getOutgoingConnection(node);
        }

        /// <summary>
        /// Moves a node by an offset outside of a mouse drag and records one undo entry. Nodes held
        /// inside a randomizer are ignored, and so is any call made while a node or a curve is
        /// being dragged, because that drag is already using the curves' saved move anchors.
        /// </summary>
        public void moveNodeElement(GraphEditorNode nodeElement, Vector d)
        {
            if (nodeElement.owner != null)
                return;

            if (_draggedNode != null || _draggedCurve != null)
                return;

            var prevCenter = UIElementExtensions.getPositionOnCanvas(nodeElement);
            moveNodeElementImpl(nodeElement, prevCenter + d);

            _history.insert(new MoveHistoryEntry
            {
                nodeID = nodeElement.nodeID,
                prevPosition = prevCenter,
                newPosition = prevCenter + d,
                graph = this,
            });
        }

        /// <summary>
        /// Throws KeyNotFoundException if the node's element is gone, since the map is indexed
        /// directly.
        /// </summary>
        private void moveNodeFromHistory(Guid nodeID, Point position)
        {
            var nodeElement = _nodeElementsMap[nodeID];
            
            moveNodeElementImpl(nodeElement, position);
        }

        /// <summary>
        /// Moves a node to an absolute canvas position. It first saves each attached curve end as
        /// the anchor, then shifts that anchor by the same offset as the node, and finally writes
        /// the new position back into the model.
        /// </summary>
        private void moveNodeElementImpl(GraphEditorNode nodeElement, Point position)
        {
            Assert.assert(_draggedNode == null);

            var prevCenter = UIElementExtensions.getPositionOnCanvas(nodeElement);
            var d = position - prevCenter;

            // The anchors must be saved before shifting, because moveConnectionLines adds the
            // offset to these saved values and not to the curve's current ends.
            initMoveConnectionLines(nodeElement);

            moveConnectionLines(nodeElement, d);
            UIElementExtensions.setPositionOnCanvas(nodeElement, position);

            storeNodePosition(nodeElement);

            Assert.assert(_draggedNode == null);
        }

        /// <summary>
        /// Converts a canvas position back into model coordinates. Example: with offset (1000,
        /// 500), canvas position (1100, 450) is stored as renderPosition (100, -50). touch() is
        /// called on the experiment after every stored move.
        /// </summary>
        private void storeNodePosition(GraphEditorNode nodeElement)
        {
            var center = UIElementExtensions.getPositionOnCanvas(nodeElement);

            _experiment.getNode(nodeElement.nodeID).renderPosition = center - _canvasCenterOffset;

            _experiment.touch();
        }

        /// <summary>
        /// The input connector owns the curve's second point (X2, Y2) and each output connector
        /// owns its first point (X1, Y1); this split is used the same way in moveConnectionLines
        /// and repositionConnectionLines.
        /// </summary>
        private void initMoveConnectionLines(GraphEditorNode nodeElement)
        {
            // Draw incoming bezier.
            if (nodeElement.inputConnector != null)
            {
                ConnectionLine cl = nodeElement.inputConnector.connectionLine;
                if (cl != null)
                {
                    cl.moveInitLocation.X = cl.curve.X2;
                    cl.moveInitLocation.Y = cl.curve.Y2;
                }
            }

            // Draw outgoing bezier.
            foreach (GraphEditorNodeConnector t in nodeElement.outputConnectorList)
            {
                ConnectionLine cl = t.connectionLine;
                if (cl != null)
                {
                    cl.moveInitLocation.X = cl.curve.X1;
                    cl.moveInitLocation.Y = cl.curve.Y1;
                }
            }
        }

        /// <summary>
        /// Sets each attached curve end to its saved anchor plus d. Because d is measured from the
        /// start of the move, repeated calls during a drag give absolute positions and never add
        /// up.
        /// </summary>
        private void moveConnectionLines(GraphEditorNode nodeElement, Vector d)
        {
            // Draw incoming bezier.
            if (nodeElement.inputConnector != null)
            {
                ConnectionLine cl = nodeElement.inputConnector.connectionLine;
                if (cl != null)
                {
                    cl.curve.X2 = cl.moveInitLocation.X + d.X;
                    cl.curve.Y2 = cl.moveInitLocation.Y + d.Y;
                }
            }

            // Draw outgoing bezier.
            foreach (GraphEditorNodeConnector t in nodeElement.outputConnectorList)
            {
                ConnectionLine cl = t.connectionLine;
                if (cl != null)
                {
                    cl.curve.X1 = cl.moveInitLocation.X + d.X;
                    cl.curve.Y1 = cl.moveInitLocation.Y + d.Y;
                }
            }
        }

        /// <summary>
        /// Creates the element for a model node, subscribes it to this control's mouse and load
        /// handlers, puts it on the canvas at its model position, and registers it in the map; Add
        /// throws if the id is already present.
        /// </summary>
        private void addNodeElement(Node node)
        {
            GraphEditorNode n = GraphEditorNodeFactory.createFor(node);
            n.Loaded += onNodeLoaded;
            n.NodeMouseEnter += onNodeMouseEnter;
            n.NodeMouseLeave += onNodeMouseLeave;
            n.ConnectorMouseDown += onNodeConnectorMouseDown;
            n.NodeMouseDown += onNodeMouseDown;
            n.NodeMouseUp += onNodeMouseUp;
            n.NodeMouseMove += onNodeMouseMove;

            /// Default style.
            n.setDefaultStyle();

            // If an element for the active node's id is being recreated, the new element takes
            // over as the active node so its highlight is kept.
            if (activeNode != null && n.nodeID == activeNode.nodeID)
            {
                activeNode = n;
                activeNode.setActivateStyle();
            }


            /// Add node to UI.
            GraphCanvas.Children.Add(n);

            var position = node.renderPosition + _canvasCenterOffset;
            UIElementExtensions.setPositionOnCanvas(n, position);

            _nodeElementsMap.Add(node.id, n);
        }

        /// <summary>
        /// Detaches an element from the canvas and the map and unsubscribes every handler added in
        /// addNodeElement; an unknown node is ignored. Any attached curves are not removed here.
        /// </summary>
        public void deleteNodeElement(Node node)
        {
            if (_nodeElementsMap.TryGetValue(node.id, out GraphEditorNode nodeElement))
            {
                // Deactivating first makes sure activeNode never points at an element that has
                // been removed.
                if (activeNode?.nodeID == node.id)
                {
                    activateNode(null);
                }

                nodeElement.Loaded -= onNodeLoaded;
                nodeElement.NodeMouseDown -= onNodeMouseDown;
                nodeElement.NodeMouseUp -= onNodeMouseUp;
                nodeElement.NodeMouseMove -= onNodeMouseMove;
                nodeElement.NodeMouseEnter -= onNodeMouseEnter;
                nodeElement.NodeMouseLeave -= onNodeMouseLeave;
                nodeElement.ConnectorMouseDown -= onNodeConnectorMouseDown;

                GraphCanvas.Children.Remove(nodeElement);
                _nodeElementsMap.Remove(nodeElement.nodeID);
            }
        }

        /// <summary>
        /// Reports whether a curve is drawn for a model connection. The output and input connectors
        /// must agree, and when they do they share one curve object, as set up by
        /// addConnectionLine.
        /// </summary>
        private bool isConnectionRendered(Connection c)
        {
            var fromNode = _nodeElementsMap[c.fromNode];
            var outputConnector = fromNode.outputConnectorList[c.fromSignal];
            var toNode = _nodeElementsMap[c.toNode];
            var inputConnector = toNode.inputConnector;
            var toIsRendered = inputConnector.connectionLine != null;
            var fromIsRendered = outputConnector.connectionLine != null;
            Assert.assert(toIsRendered == fromIsRendered);
            Assert.assert(!toIsRendered || outputConnector.connectionLine.curve == inputConnector.connectionLine.curve);
            return toIsRendered;
        }

        /// <summary>
        /// Curve ends are measured with TransformToAncestor and ActualWidth/ActualHeight, which
        /// give meaningful values only after layout, so a connection waits until both elements have
        /// raised Loaded.
        /// </summary>
        public bool bothNodesAreLoadedForConnectionToRender(Connection c)
        {
            var foundFrom = _nodeElementsMap.TryGetValue(c.fromNode, out GraphEditorNode from);
            var foundTo = _nodeElementsMap.TryGetValue(c.toNode, out GraphEditorNode to);
            Assert.assert(foundFrom == foundTo);
            return foundFrom && from.IsLoaded && to.IsLoaded;
        }

        /// <summary>
        /// Creates one curve between the centers of the output connector at c.fromSignal and the
        /// target's input connector, and gives both connectors a ConnectionLine that shares this
        /// curve. Example: a 10 by 10 connector whose top-left corner is at (300, 120) on the
        /// canvas gives an end point of (305, 125).
        /// </summary>
        public void addConnectionLine(Connection c)
        {
            var from = _nodeElementsMap[c.fromNode];
            var to = _nodeElementsMap[c.toNode];

            var outputConn = from.outputConnectorList[c.fromSignal];
            var inputConn = to.inputConnector;

            var fromPos = outputConn.TransformToAncestor(GraphCanvas).Transform(Origin);
            var toPos = inputConn.TransformToAncestor(GraphCanvas).Transform(Origin);

            fromPos += new Vector(outputConn.ActualWidth * 0.5, outputConn.ActualHeight * 0.5);
            toPos += new Vector(inputConn.ActualWidth * 0.5, inputConn.ActualHeight * 0.5);

            var curve = new BezierCurveConnection
            {
                X1 = fromPos.X,
                Y1 = fromPos.Y,
                X2 = toPos.X,
                Y2 = toPos.Y
            };

            outputConn.connectionLine = new ConnectionLine { curve = curve };
            inputConn.connectionLine = new ConnectionLine { curve = curve };

            GraphCanvas.Children.Add(curve);
            setCurveStyle(curve, true);
        }

        /// <summary>
        /// The curve is reached through the input connector, since both connectors reference the
        /// same one, and clearing both connectionLine fields makes isConnectionRendered return
        /// false again.
        /// </summary>
        public void removeConnectionLine(Connection c)
        {
            var from = _nodeElementsMap[c.fromNode];
            var to = _nodeElementsMap[c.toNode];

            var outputConn = from.outputConnectorList[c.fromSignal];
            var inputConn = to.inputConnector;

            GraphCanvas.Children.Remove(inputConn.connectionLine.curve);

            outputConn.connectionLine = null;
            inputConn.connectionLine = null;
        }

        /// <summary>
        /// Moves a node's element out of the canvas and into a randomizer element. It disables its
        /// connectors and shrinks it, and the owner field then makes moveNodeElement and the drag
        /// snap lists skip it.
        /// </summary>
        private void assignedRandomizerNodeElement(Node node, NodeRandomizer randomizer)
        {
            var nodeElement = _nodeElementsMap[node.id];
            var randomizerElement = _nodeElementsMap[randomizer.id];
            Assert.assert(nodeElement.owner == null);
            Assert.assert(nodeElement is GraphEditorGenericNode);
            Assert.assert(randomizerElement is GraphEditorRandomizerNode);
            var randomizerNode = (GraphEditorRandomizerNode)randomizerElement;

            nodeElement.owner = randomizerNode;

            nodeElement.enableConnectors(false);

            GraphCanvas.Children.Remove(nodeElement);
            nodeElement.zoomNode(DesignSettings.ShrinkNodeScale, false);
            randomizerNode.attachNode((GraphEditorGenericNode)nodeElement);
        }

        /// <summary>
        /// Reverses assignedRandomizerNodeElement in the opposite order: detach, restore scale, put
        /// back on the canvas, then place it at its model position so it reappears where it was
        /// stored.
        /// </summary>
        private void removedRandomizerNodeElement(Node node, NodeRandomizer randomizer)
        {
            var nodeElement = _nodeElementsMap[node.id];
            var randomizerElement = _nodeElementsMap[randomizer.id];
            Assert.assert(nodeElement.owner == randomizerElement);
            Assert.assert(randomizerElement is GraphEditorRandomizerNode);
            var randomizerNode = (GraphEditorRandomizerNode)randomizerElement;

            nodeElement.owner = null;

            nodeElement.enableConnectors(true);

            randomizerNode.removeNode(nodeElement);
            nodeElement.zoomNode(DesignSettings.DefaultNodeScale, false);
            GraphCanvas.Children.Add(nodeElement);
            UIElementExtensions.setPositionOnCanvas(nodeElement, node.renderPosition + _canvasCenterOffset);

        }

        /// <summary>
        /// Recomputes curve ends from the connectors' current layout rather than from saved
        /// anchors; called once a node has loaded and its connectors have real sizes.
        /// </summary>
        private void repositionConnectionLines(GraphEditorNode nodeElement)
        {
            // Redraw incoming bezier.
            if (nodeElement.inputConnector != null)
            {
                GraphEditorNodeConnector inputConnector = nodeElement.inputConnector;
                if (inputConnector.connectionLine != null)
                {
                    var p2 = inputConnector.TransformToAncestor(GraphCanvas).Transform(Origin);
                    inputConnector.connectionLine.curve.X2 = p2.X + inputConnector.ActualWidth * 0.5;
                    inputConnector.connectionLine.curve.Y2 = p2.Y + inputConnector.ActualHeight * 0.5;
                }
            }

            // Redraw outgoing bezier.
            foreach (GraphEditorNodeConnector outputConnector in nodeElement.outputConnectorList)
            {
                if (outputConnector.connectionLine != null)
                {
                    var p1 = outputConnector.TransformToAncestor(GraphCanvas).Transform(Origin);
                    outputConnector.connectionLine.curve.X1 = p1.X + outputConnector.ActualWidth * 0.5;
                    outputConnector.connectionLine.curve.Y1 = p1.Y + outputConnector.ActualHeight * 0.5;
                }
            }
        }

        /// <summary>
        /// Replaces the displayed graph. The active node's id is saved first because deleting the
        /// old elements clears activeNode, and it is used at the end to select the same node again
        /// if it still exists.
        /// </summary>
        public void updateGraph(ExperimentSetup experiment)
        {
            var prevActiveID = activeNode?.nodeID;

            if(_experiment != null)
            {
                foreach (var node in _experiment.nodes)
                {
                    deleteNodeElement(node);
                }
            }

            _experiment = experiment;

            // Nothing to do when not loaded.
            if (!_loadedControl)
                return;

            // These assertions fail if the above clear is missing.
            Assert.assert(_nodeElementsMap.Count == 0);
            Assert.assert(activeNode == null);
            // Also removes curves and any other child that deleteNodeElement does not remove.
            GraphCanvas.Children.Clear();

            // Finish early when there is no graph to render.
            if (_experiment == null)
                return;

            addLock();

            // Add nodes
            foreach(var node in _experiment.nodes)
            {
                addNodeElement(node);
            }

            // Set randomizers
            foreach (var node in _experiment.nodes)
            {
                if (node is NodeRandomizer randomizer)
                {
                    foreach (var containedNodeID in randomizer.containedNodes)
                    {
                        var containedNode = _experiment.getNode(containedNodeID);
                        assignedRandomizerNodeElement(containedNode, randomizer);
                    }
                }
            }

            if (prevActiveID != null && _nodeElementsMap.TryGetValue(prevActiveID.Value, out GraphEditorNode prevActiveNode))
            {
                activateNode(prevActiveNode);
            }
        }

        /// <summary>
        /// A double click raises NodeSelected and starts no drag. A single press opens a history
        /// sequence, records the drag start, lifts the node to z-index 100 above curves (z-index
        /// 5), and collects snap targets from every other node not held inside a randomizer.
        /// </summary>
        private void onNodeMouseDown(object sender, MouseButtonEventArgs e)
        {
            // While a curve is being dragged, the press is left unhandled so the connection
            // gesture keeps control.
            if (_draggedCurve != null)
                return;

            e.Handled = true;

            Assert.assert(sender is GraphEditorNode);
            var nodeElement = sender as GraphEditorNode;
            if (e.ClickCount == 2)
            {
                NodeSelected?.Invoke(this, nodeElement);
                return;
            }

            _history.startSequence();

            _clickPosition = e.GetPosition(this.GraphCanvas);

            _initialCenter = nodeElement.getSnapOnInfo().center;

            _draggedNode = nodeElement;
            initMoveConnectionLines(nodeElement);

            _priorZIndex = Panel.GetZIndex(_draggedNode);
            Panel.SetZIndex(_draggedNode, 100);

            // Find other nodes
            foreach (GraphEditorNode other in _nodeElementsMap.Values)
            {
                if (_draggedNode.nodeID == other.nodeID)
                    continue;

                if (other.owner != null)
                    continue;

                var info = other.getSnapOnInfo();

                _otherNodesList.Add(info);

                _otherXs.Add(info.center.X);
                _otherYs.Add(info.center.Y);
            }

            // Capturing the mouse keeps move and up events coming to this node when the cursor
            // moves ahead of it.
            _draggedNode.CaptureMouse();
        }

        /// <summary>
        /// Ends whichever drag is active. A curve drag commits the sequence only if setConnection
        /// created a connection. A node drag with no net movement counts as a click and activates
        /// the node. Otherwise the node may be assigned to a randomizer under the cursor, and its
        /// final position is stored with one MoveHistoryEntry inside the open sequence.
        /// </summary>
        private void onNodeMouseUp(object sender, MouseButtonEventArgs e)
        {
            Assert.assert(sender is GraphEditorNode);
            Assert.assert(_draggedNode == null || _draggedCurve == null);
            if (_draggedNode == null && _draggedCurve == null)
                return;

            Assert.assert(_history.isSequencing);

            if (_draggedCurve != null)
            {
                if (setConnection())
                {
                    _history.closeSequence();
                }
                else
                {
                    _history.abortSequence();
                }
                return;
            }

            Assert.assert(_draggedNode != null);

            _draggedNode.ReleaseMouseCapture();

            Panel.SetZIndex(_draggedNode, _priorZIndex);
            _priorZIndex = 0;

            // _draggedNode is cleared before anything below can reach moveNodeElementImpl, whose
            // assertions require that no drag is active.
            var dropNode = _draggedNode;
            _draggedNode = null;

            var currentPosition = e.GetPosition(GraphCanvas);
            // Hit-testing uses the snap info gathered at mouse down, so it has to run before those
            // lists are cleared.
            var otherNode = _otherNodesList.Find(other => other.contains(currentPosition));
            bool hasContainer = otherNode != null && otherNode.container != null;

            _otherNodesList.Clear();

            _otherXs.Clear();
            _otherYs.Clear();


            // Compares snap centers rather than raw cursor positions, so a press that moved the
            // cursor but was snapped back to its start point still counts as a click.
            var offset = dropNode.getSnapOnInfo().center - _initialCenter;
            if (offset.X == 0 && offset.Y == 0)
            {
                activateNode(dropNode);
                _history.abortSequence();
                return;
            }

            // Randomizer assignment?
            if (dropNode is GraphEditorGenericNode && hasContainer && !(dropNode is GraphEditorFrameNode))
            {
                var node = _experiment.getNode(dropNode.nodeID);
                var container = _experiment.getNode(otherNode.container.nodeID);
                Assert.assert(container is NodeRandomizer);
                _experiment.assignNodeToRandomizer(node, (NodeRandomizer)container);
                _randomizerNode = null;
            }

            var dropNodePos = UIElementExtensions.getPositionOnCanvas(dropNode);
            storeNodePosition(dropNode);

            _history.insert(new MoveHistoryEntry
            {
                nodeID = dropNode.nodeID,
                prevPosition = dropNodePos - offset,
                newPosition = dropNodePos,
                graph = this,
            });

            _history.closeSequence();
            _scaled = false;
        }

        /// <summary>
        /// Moves the dragged node to follow the cursor. It detaches the node from a randomizer on
        /// the first real move, shrinks or restores it as it crosses a container's area, snaps each
        /// axis to a nearby node center, and moves its curve ends by the same offset.
        /// </summary>
        private void onNodeMouseMove(object sender, MouseEventArgs e)
        {
            if (_draggedNode == null)
                return;

            var currentPosition = e.GetPosition(this.GraphCanvas);
            var d = currentPosition - _clickPosition;
            // Ignores events where the cursor has not left the press point, so a plain click never
            // detaches a node from its randomizer.
            if (d.X == 0 && d.Y == 0)
                return;

            // The removal runs inside the history sequence opened on mouse down, so it belongs to
            // the same undoable drag. _scaled is set because the node was shown shrunk while
            // inside the container.
            if (_draggedNode.owner != null)
            {
                Assert.assert(_history.isSequencing);
                _randomizerNode = _draggedNode.owner;
                var node = _experiment.getNode(_draggedNode.nodeID);
                _experiment.removeNodeFromRandomizer(node);
                _scaled = true;
            }

            if (!(_draggedNode is GraphEditorRandomizerNode) && !(_draggedNode is GraphEditorFrameNode))
            {
                var otherNode = _otherNodesList.Find(other => other.container != null && other.contains(currentPosition));
                if (otherNode != null)
                {
                    _randomizerNode = otherNode.container;
                    if (!_scaled && _randomizerNode != null)
                    {
                        _draggedNode.zoomNode(DesignSettings.ShrinkNodeScale, true);
                        _randomizerNode.addHeight(DesignSettings.NodeHeight, true);
                        _scaled = true;
                    }
                }
                else
                {
                    if (_scaled && _randomizerNode != null)
                    {
                        _draggedNode.zoomNode(DesignSettings.DefaultNodeScale, true);
                        _randomizerNode.addHeight(-DesignSettings.NodeHeight, true);
                        _randomizerNode = null;
                        _scaled = false;
                    }
                }
            }

            // Example with SNAP_WINDOW 10: start center (200, 150) and d (45, 3) give newCenter
            // (245, 153). Another node's X of 250 lies within 240..260, so X becomes 250 and d.X
            // becomes 50. With no Y center within 143..163, Y stays 153.
            var newCenter = _initialCenter + d;
            var otherX = _otherXs.Find(otherX => (otherX - SNAP_WINDOW) <= newCenter.X && newCenter.X <= (otherX + SNAP_WINDOW));
            // List.Find returns 0 when no center lies in the window, so 0 is read as no snap
            // target.
            if (otherX != 0)
            {
                newCenter.X = otherX;
                d.X = otherX - _initialCenter.X;
            }

            var otherY = _otherYs.Find(otherY => (otherY - SNAP_WINDOW) <= newCenter.Y && newCenter.Y <= (otherY + SNAP_WINDOW));
            if (otherY != 0)
            {
                newCenter.Y = otherY;
                d.Y = otherY - _initialCenter.Y;
            }

            // d now includes any snapping, so the curves end exactly at the snapped node position.
            moveConnectionLines(_draggedNode, d);

            // Canvas position is the snapped center minus the node's own snap offset, the same
            // relation used to get the center.
            var newPoint = newCenter - _draggedNode.getSnapOnInfo().snap;
            UIElementExtensions.setPositionOnCanvas(_draggedNode, newPoint);
        }

        /// <summary>
        /// A null curve is allowed and ignored, which onNodeMouseLeave relies on when no curve is
        /// being dragged. Active styling marks a curve whose free end is over a valid target.
        /// </summary>
        private static void setCurveStyle(BezierCurveConnection curve, bool active)
        {
            if (curve != null)
            {
                Panel.SetZIndex(curve, 5);
                if (active)
                    curve.Path.Style = Application.Current.FindResource("ActiveGraphEditorConnectionCurveStyle") as Style;
                else
                    curve.Path.Style = Application.Current.FindResource("InactiveGraphEditorConnectionCurveStyle") as Style;
            }
        }

        /// <summary>
        /// The clicked connector becomes the fixed end, and both points start at its center until
        /// the first canvas move pulls the free end away.
        /// </summary>
        private BezierCurveConnection startNewConnection(GraphEditorNodeConnector connectorElement)
        {
            _beginConnector = connectorElement;
            _endConnector = null;

            // Start and end point both lie at the center of the clicked connector.
            var anchorPoint = _beginConnector.TransformToAncestor(GraphCanvas).Transform(Origin);
            return new BezierCurveConnection()
            {
                X1 = anchorPoint.X + _beginConnector.ActualWidth / 2.0,
                Y1 = anchorPoint.Y + _beginConnector.ActualHeight / 2.0,

                X2 = anchorPoint.X + _beginConnector.ActualWidth / 2.0,
                Y2 = anchorPoint.Y + _beginConnector.ActualHeight / 2.0,
            };
        }

        /// <summary>
        /// Picking up an end of an existing connection detaches it. The opposite connector becomes
        /// the fixed end, the existing curve is copied so the dragged line starts with the same
        /// shape, and the connection is removed from the model. Dropping the copy elsewhere then
        /// reconnects it inside the same history sequence.
        /// </summary>
        private BezierCurveConnection startFromExistingConnection(GraphEditorNodeConnector connectorElement)
        {
            var thisNode = _experiment.getNode(connectorElement.parentNode.nodeID);
            Connection oldConnection;
            switch (connectorElement.type)
            {
                case GraphEditorNodeConnector.ConnectorType.input: // if you pickup on the inputPort
                    oldConnection = _experiment.getIncomingConnection(thisNode);
                    Assert.assert(oldConnection != null, "Incoming connection not found.");
                    GraphEditorNode fromNode = _nodeElementsMap[oldConnection.fromNode];
                    _beginConnector = fromNode.outputConnectorList[oldConnection.fromSignal];
                    break;
                case GraphEditorNodeConnector.ConnectorType.output:
                    {
                        oldConnection = _experiment.getOutgoingConnection(thisNode);
                        Assert.assert(oldConnection != null, "Outgoing connection not found.");
                        GraphEditorNode toNode = _nodeElementsMap[oldConnection.toNode];
                        _beginConnector = toNode.inputConnector;
                        break;
                    }
                default:
                    Assert.fail();
                    throw new InvalidOperationException();
            }
            _endConnector = null;

            Logging.info(this, LogTag.gui, $"Remove Line from {oldConnection.fromNode}[{oldConnection.fromSignal}] to {oldConnection.toNode}");

            // Copy all line points to the cloned connection.
            BezierCurveConnection clone = _beginConnector.connectionLine.curve.clone();

            // The curve is copied before disconnecting, while _beginConnector.connectionLine still
            // references it.
            _experiment.disconnect(oldConnection);

            return clone;
        }

        /// <summary>
        /// Ignored while a node is being dragged. Otherwise it opens a history sequence that is
        /// closed or aborted on release, and starts either a new line or a picked-up existing one
        /// depending on whether the connector is already connected.
        /// </summary>
        private void onNodeConnectorMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (_draggedNode != null)
                return;

            Assert.assert(_draggedCurve == null);
            Assert.assert(_beginConnector == null);
            Assert.assert(_endConnector == null);

            _history.startSequence();

            Assert.assert(sender is GraphEditorNodeConnector);
            var connectorElement = sender as GraphEditorNodeConnector;
            if (connectorElement.connectionLine == null)
            {
                _draggedCurve = startNewConnection(connectorElement);
            }
            else
            {
                _draggedCurve = startFromExistingConnection(connectorElement);
            }

            Assert.assert(_draggedCurve != null);
            Assert.assert(_beginConnector != null);
            Assert.assert(_endConnector == null);

            // The curve starts inactive; onNodeMouseEnter switches it to active when the cursor
            // reaches a compatible node.
            setCurveStyle(_draggedCurve, false);
            GraphCanvas.Children.Add(_draggedCurve);

            // Handle here to prevent undesired connector dragged.
            e.Handled = true;
        }

        /// <summary>
        /// Removes the temporary curve and, when a valid end connector was found, creates the model
        /// connection; it returns whether a connection was made so the caller can close or abort
        /// the history sequence. The begin and end connector fields are cleared on both paths.
        /// </summary>
        private bool setConnection()
        {
            Assert.assert(_draggedCurve != null);
            Assert.assert(_beginConnector != null);

            GraphCanvas.Children.Remove(_draggedCurve);
            _draggedCurve = null;

            if (_endConnector != null)
            {
                GraphEditorNodeConnector from, to;
                switch (_beginConnector.type)
                {
                    case GraphEditorNodeConnector.ConnectorType.input:
                        Assert.assert(_endConnector.type == GraphEditorNodeConnector.ConnectorType.output);
                        from = _beginConnector;
                        to = _endConnector;
                        break;
                    case GraphEditorNodeConnector.ConnectorType.output:
                        Assert.assert(_endConnector.type == GraphEditorNodeConnector.ConnectorType.input);
                        from = _endConnector;
                        to = _beginConnector;
                        break;
                    default:
                        Assert.fail();
                        throw new InvalidOperationException();
                }

                // After the switch, `to` always holds the output connector and `from` the input
                // connector, so the model connection runs from the output connector's node and
                // signal index to the input connector's node.
                var fromID = to.parentNode.nodeID;
                var fromSignal = to.signalIndex;
                Node fromNode = _experiment.getNode(fromID);

                var toID = from.parentNode.nodeID;
                Node toNode = _experiment.getNode(toID);

                _experiment.connect(fromNode, fromSignal, toNode);

                Logging.info(this, LogTag.gui, $"Add connection from {fromID}[{fromSignal}] to {toID}");

                _beginConnector = null;
                _endConnector = null;
                return true;
            }
            else
            {
                _beginConnector = null;
                _endConnector = null;
                return false;
            }
        }

        /// <summary>
        /// Returns the connector on the hovered node that can complete the drag: its output
        /// connector when the fixed end is an input, its input connector when the fixed end is an
        /// output. It returns null for the fixed end's own node, for a connector that already has a
        /// line, and for senders that are not nodes.
        /// </summary>
        private GraphEditorNodeConnector getConnectionIfValid(object sender)
        {
            Assert.assert(_draggedCurve != null);
            Assert.assert(_beginConnector != null);

            if (sender is GraphEditorNode)
            {
                var node = sender as GraphEditorNode;

                if (_beginConnector.type == GraphEditorNodeConnector.ConnectorType.input)
                {
                    var outputConnector = getValidOutputConnector(node);

                    // Check for self connection
                    if (_beginConnector.parentNode.nodeID == node.nodeID)
                        return null;

                    // Check for multiple connection
                    if (_beginConnector.type == GraphEditorNodeConnector.ConnectorType.input && outputConnector != null && outputConnector.connectionLine != null)
                        return null;
                    return outputConnector;
                }
                else if (_beginConnector.type == GraphEditorNodeConnector.ConnectorType.output)
                {
                    // Check for self connection
                    if (_beginConnector.parentNode.nodeID == node.nodeID)
                        return null;

                    // Check for multiple connection
                    if (_beginConnector.type == GraphEditorNodeConnector.ConnectorType.output && node.inputConnector != null && node.inputConnector.connectionLine != null)
                        return null;
                    return (sender as GraphEditorNode).inputConnector;
                }
                else
                {
                    Assert.fail();
                    throw new InvalidOperationException();
                }
            }

            // Not compatible sender
            return null;
        }

        /// <summary>
        /// Nodes are expected to expose at most one output connector here; none yields null, so
        /// such a node cannot become the source.
        /// </summary>
        private GraphEditorNodeConnector getValidOutputConnector(GraphEditorNode node)
        {
            if (node.outputConnectorList.Count == 0)
                return null;

            Assert.assert(node.outputConnectorList.Count == 1);
            return node.outputConnectorList[0];
        }

        /// <summary>
        /// Only updates state while a curve is being dragged; the curve is shown active only when
        /// the hovered node offers a valid connector.
        /// </summary>
        private void onNodeMouseEnter(object sender, MouseEventArgs e)
        {
            Assert.assert(_endConnector == null);
            if (_draggedCurve != null)
            {
                Assert.assert(_beginConnector != null);
                _endConnector = getConnectionIfValid(sender);
                setCurveStyle(_draggedCurve, _endConnector != null);
            }
        }

        private void onNodeMouseLeave(object sender, MouseEventArgs e)
        {
            _endConnector = null;
            setCurveStyle(_draggedCurve, false);
        }

        /// <summary>
        /// Moves the free end of the dragged curve. It follows the cursor, or locks onto the center
        /// of a valid end connector. An input fixed end means the free end is the output side (X1,
        /// Y1), and an output fixed end means the free end is X2, Y2.
        /// </summary>
        private void onGraphCanvasMouseMove(object sender, MouseEventArgs e)
        {
            if (_draggedCurve != null)
            {
                Assert.assert(_beginConnector != null);
                Point p;
                if (_endConnector == null)
                {
                    p = e.GetPosition(this.GraphCanvas);
                }
                else
                {
                    p = _endConnector.TransformToAncestor(GraphCanvas).Transform(Origin);
                    p += new Vector(_endConnector.ActualWidth / 2.0, _endConnector.ActualHeight / 2.0);
                }

                switch (_beginConnector.type)
                {
                    case GraphEditorNodeConnector.ConnectorType.input:
                        _draggedCurve.X1 = p.X;
                        _draggedCurve.Y1 = p.Y;
                        break;
                    case GraphEditorNodeConnector.ConnectorType.output:
                        _draggedCurve.X2 = p.X;
                        _draggedCurve.Y2 = p.Y;
                        break;
                    default:
                        Assert.fail();
                        throw new InvalidOperationException();
                }
            }
        }

        /// <summary>
        /// Handles a release that ends a curve drag. The sequence is closed, not aborted, so when
        /// an existing connection was picked up its removal in startFromExistingConnection stays
        /// committed. The connection state is reset whether or not a curve was active.
        /// </summary>
        private void onGraphCanvasMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (_draggedCurve != null)
            {
                /// Remove the dragged Curve.
                GraphCanvas.Children.Remove(_draggedCurve);

                _history.closeSequence();
            }
            _draggedCurve = null;
            _beginConnector = null;
            _endConnector = null;
        }

        /// <summary>
        /// Each model change is mirrored onto the canvas. A connection whose nodes have not loaded
        /// yet is skipped here and drawn later by onNodeLoaded.
        /// </summary>
        public void onGraphChanged(object sender, ExperimentSetup.GraphUpdateArgs args)
        {
            if (args is ExperimentSetup.NodeAddedArgs nodeAddedArgs)
            {
                addNodeElement(nodeAddedArgs.node);
            }
            else if (args is ExperimentSetup.NodeDeletedArgs nodeDelArgs)
            {
                deleteNodeElement(nodeDelArgs.node);
            }
            else if (args is ExperimentSetup.ConnectedArgs connectedArgs)
            {
                if (bothNodesAreLoadedForConnectionToRender(connectedArgs.connection))
                {
                    addConnectionLine(connectedArgs.connection);
                }
                // try again when Loaded event is emitted.
            }
            else if (args is ExperimentSetup.ConnectionsDeletedArgs connectionsDelArgs)
            {
                // Remove all connection curves from UI
                foreach (var c in connectionsDelArgs.connections)
                {
                    // Only drawn curves are removed, because a connection may still be waiting for
                    // its nodes to load.
                    if (isConnectionRendered(c))
                    {
                        removeConnectionLine(c);
                    }
                }
            }
            else if (args is ExperimentSetup.RandomizerAssignedArgs RandomizerAssignedArgs)
            {
                assignedRandomizerNodeElement(RandomizerAssignedArgs.node, RandomizerAssignedArgs.randomizer);
            }
            else if (args is ExperimentSetup.RandomizerRemovedArgs RandomizerRemovedArgs)
            {
                removedRandomizerNodeElement(RandomizerRemovedArgs.node, RandomizerRemovedArgs.randomizer);
            }
        }

        /// <summary>
        /// The graph is rebuilt on every load, which also covers an experiment that was assigned
        /// while the control was not loaded.
        /// </summary>
        private void onLoaded(object sender, RoutedEventArgs e)
        {
            Logging.info(this, LogTag.lifecycle, "");
            _loadedControl = true;
            updateGraph(_experiment);
        }

        private void onUnloaded(object sender, RoutedEventArgs e)
        {
            Logging.info(this, LogTag.lifecycle, "");
            _loadedControl = false;
        }

        /// <summary>
        /// Each time a node element finishes loading, draws every connection whose two nodes are
        /// now both loaded and that has no curve yet, then realigns this node's curve ends to its
        /// laid-out connectors.
        /// </summary>
        private void onNodeLoaded(object sender, RoutedEventArgs e)
        {
            foreach(var c in _experiment.connections)
            {
                if (bothNodesAreLoadedForConnectionToRender(c) && !isConnectionRendered(c))
                {
                    addConnectionLine(c);
                }
            }

            Assert.assert(sender is GraphEditorNode);
            repositionConnectionLines(sender as GraphEditorNode);
        }
    }
}
