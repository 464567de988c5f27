/*
 * Abstract base for the graph editor's node controls. It creates input and output connectors and a
 * resizer, hooks their mouse events, and hands each one to a subclass through the protected
 * abstract add methods, which decide where it sits. Node-level events are re-raised so listeners
 * get the same signals whichever subclass is shown. Drag-area events carry the node as sender,
 * while connector and resizer events carry the child control. getSnapOnInfo reports geometry for
 * snapping and resolves nested nodes through their owner, and zoomNode scales the node.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

using core;
using core.util;
using core.project;

using cydetra;
using cydetra.gui.util;

using core.diagnostics;

using System.Windows.Documents;


namespace cydetra.gui.design {
	public abstract class GraphEditorNode : UserControl {
		
		/// <summary>
		/// Snapping geometry of a node: location is its top-left corner, size its actual extent,
		/// and snap the offset of its snap point from location.
		/// </summary>
		public class SnapPositionInfo {
			public Point location;
			public Vector size, snap, snapRange;
			public GraphEditorRandomizerNode container;
			
			/// <summary>
			/// This is the snap point, not the middle: in the base getSnapOnInfo snap equals size,
			/// so location (10,20) and size (100,50) give (110,70), the bottom-right corner.
			/// </summary>
			public Point center {
				get {
					return location + snap;
				}
			}
			
			/// <summary>
			/// The test is inclusive on every edge, so a point on the border counts as inside; a
			/// negative size component makes it false for every point.
			/// </summary>
			public bool contains(Point pt) {
				Point ltc = location;
				Point rbc = location + size;
				return ltc.X <= pt.X && pt.X <= rbc.X && ltc.Y <= pt.Y && pt.Y <= rbc.Y;
			}
		}
		
		/// <summary>
		/// Stays null until addInputConnector runs; enableConnectors checks for that.
		/// </summary>
		public GraphEditorNodeConnector inputConnector;
		/// <summary>
		/// Filled in the order addOutputConnector is called, which the factory does by ascending
		/// signal index.
		/// </summary>
		public List<GraphEditorNodeConnector> outputConnectorList;
		public ResizeNodeControl resizer;
		/// <summary>
		/// When set, getSnapOnInfo places this node relative to the owner instead of reading its
		/// own Canvas position.
		/// </summary>
		public GraphEditorRandomizerNode owner;
		
		public abstract string nodeName { get; set; }
		public abstract Guid nodeID { get; set;  }
		public abstract bool isEditable { get; }
		public abstract bool isRemovable { get; }
		public abstract Uri iconUri { get; set; }
		
		protected List<Brush> _interactionBrushes;
		protected int _interactionBrushIndex;
		
		protected abstract void addOutputConnector(GraphEditorNodeConnector output);
		protected abstract void addInputConnector(GraphEditorNodeConnector output);
		protected abstract void addResizer(ResizeNodeControl resizer);
		public abstract void setDefaultStyle();
		public abstract void setActivateStyle();
		public event EventHandler<MouseButtonEventArgs> NodeMouseDown;
		public event EventHandler<MouseButtonEventArgs> NodeMouseUp;
		public event EventHandler<MouseEventArgs> NodeMouseMove;
		public event EventHandler<MouseEventArgs> NodeMouseEnter;
		public event EventHandler<MouseEventArgs> NodeMouseLeave;
		public event EventHandler<MouseEventArgs> ConnectorMouseEnter;
		public event EventHandler<MouseEventArgs> ConnectorMouseLeave;
		public event EventHandler<MouseButtonEventArgs> ConnectorMouseDown;
		public event EventHandler<MouseButtonEventArgs> ConnectorMouseUp;
		public event EventHandler<RoutedEventArgs> ResizerClick;
		
		
		/// <summary>
		/// Hooking enter and leave here makes NodeMouseEnter and NodeMouseLeave fire from
		/// construction on; enableConnectors may detach them later.
		/// </summary>
		public GraphEditorNode() {
			outputConnectorList = new List<GraphEditorNodeConnector>();
			
			MouseEnter += onMouseEnter;
			MouseLeave += onMouseLeave;
			
			_interactionBrushes = new List<Brush>();
		}
		
		/// <summary>
		/// Handlers are attached before the subclass places the connector, and the -10 right margin
		/// lets it overhang the node's right edge.
		/// </summary>
		public void addOutputConnector(int signalIndex) {
			GraphEditorNodeConnector outputConnector = new GraphEditorNodeConnector();
			outputConnector.ConnectorMouseDown += onConnectorMouseDown;
			outputConnector.ConnectorMouseUp += onConnectorMouseUp;
			outputConnector.MouseEnter += onConnectorMouseEnter;
			outputConnector.MouseLeave += onConnectorMouseLeave;
			outputConnector.Margin = new Thickness(0, 0, -10, 0);
			outputConnector.Cursor = Cursors.SizeAll;
			
			outputConnector.type = GraphEditorNodeConnector.ConnectorType.output;
			outputConnector.signalIndex = signalIndex;
			outputConnector.parentNode = this;
			
			addOutputConnector(outputConnector);
			outputConnectorList.Add(outputConnector);
		}

		/// <summary>
		/// Each call replaces inputConnector with a new one, and a signalIndex of -1 marks it as
		/// the input.
		/// </summary>
		public void addInputConnector() {
			inputConnector = new GraphEditorNodeConnector();
			inputConnector.ConnectorMouseDown += onConnectorMouseDown;
			inputConnector.ConnectorMouseUp += onConnectorMouseUp;
			inputConnector.MouseEnter += onConnectorMouseEnter;
			inputConnector.MouseLeave += onConnectorMouseLeave;
			inputConnector.Margin = new Thickness(-10, 0, 0, 0);
			inputConnector.Cursor = Cursors.SizeAll;

			inputConnector.type = GraphEditorNodeConnector.ConnectorType.input;
			inputConnector.signalIndex = -1;
			inputConnector.parentNode = this;

			addInputConnector(inputConnector);
		}
		
		/// <summary>
		/// The -15 vertical margins let the resizer overlap the node's top and bottom edges; its
		/// clicks reach ResizerClick listeners through onResizerClick.
		/// </summary>
		public void addResizer() {
			resizer = new ResizeNodeControl();
			resizer.ResizerClick += onResizerClick;
			resizer.Margin = new Thickness(0, -15, 0, -15);
			resizer.Cursor = Cursors.SizeNS;
			
			addResizer(resizer);
		}
		
		/// <summary>
		/// Connectors are set to Hidden rather than Collapsed, so they keep their layout space and
		/// the node does not change size.
		/// </summary>
		public void enableConnectors(bool enabled) {
			if(inputConnector != null) {
				inputConnector.IsEnabled = enabled;
				inputConnector.Visibility = enabled ? Visibility.Visible : Visibility.Hidden;
				
				// The node's enter and leave relays are switched together with the connectors, but
				// only for nodes that have an input connector.
				if(! enabled) {
					MouseEnter -= onMouseEnter;
					MouseLeave -= onMouseLeave;
				}else {
					// Removing first keeps re-enabling idempotent: removing an unattached handler
					// does nothing, so repeated calls never attach a handler twice.
					MouseEnter -= onMouseEnter;
					MouseLeave -= onMouseLeave;
					MouseEnter += onMouseEnter;
					MouseLeave += onMouseLeave;
				}
			}
			
			foreach(GraphEditorNodeConnector c in outputConnectorList) {
				c.IsEnabled = enabled;
				c.Visibility = enabled ? Visibility.Visible : Visibility.Hidden;
			}
		}
		
		/// <summary>
		/// Nested nodes resolve recursively: the owner's own snap location plus this node's offset
		/// inside it, so a chain of owners adds up to a Canvas position. The base result has a zero
		/// snapRange and no container; overrides can supply them.
		/// </summary>
		public virtual SnapPositionInfo getSnapOnInfo() {
			Point location = (owner == null ? new Point(Canvas.GetLeft(this), Canvas.GetTop(this)) : owner.getSnapOnInfo().location + owner.getOffset(this));
			Vector size = new Vector(ActualWidth, ActualHeight);
			Vector snap = size;
			Vector snapRange = new Vector(0, 0);
			
			return new SnapPositionInfo() { location = location, snap = snap, snapRange = snapRange, container = null, size = size };
		}
		
		public virtual void setDeactivateStyle() {
			setDefaultStyle();
		}
		
		/// <summary>
		/// Errors while building or starting the animation are logged and not rethrown.
		/// </summary>
		public void zoomNode(double to, bool animation = true) {
			try {
				if(animation) {
					
					// A fresh ScaleTransform gives the ScaleX/ScaleY paths below a target. The
					// animation always starts from DefaultNodeScale rather than the current scale.
					LayoutTransform = new ScaleTransform();
				
					Duration duration = DesignSettings.ShrinkAnimationDuration;
					
					double from = DesignSettings.DefaultNodeScale;
										
					var sb = new Storyboard();
					
					var myDoubleAnimationX = new DoubleAnimation();
					myDoubleAnimationX.Duration = duration;
					myDoubleAnimationX.From = from;
					myDoubleAnimationX.To = to;
				
				
					sb.Children.Add(myDoubleAnimationX);
				
					Storyboard.SetTargetProperty(myDoubleAnimationX, new PropertyPath("LayoutTransform.ScaleX"));
					Storyboard.SetTarget(myDoubleAnimationX, this);
										
					
					var myDoubleAnimationY = new DoubleAnimation();
					myDoubleAnimationY.Duration = duration;
					myDoubleAnimationY.From = from;
					myDoubleAnimationY.To = to;
				
				
					sb.Children.Add(myDoubleAnimationY);
				
					Storyboard.SetTargetProperty(myDoubleAnimationY, new PropertyPath("LayoutTransform.ScaleY"));
					Storyboard.SetTarget(myDoubleAnimationY, this);
					
					sb.Begin();
				}else {
					// Without animation, the scale is applied at once around the point
					// (NodeCenterScale, NodeCenterScale).
					LayoutTransform = new ScaleTransform(to, to, DesignSettings.NodeCenterScale, DesignSettings.NodeCenterScale);
				}
			}catch(Exception e) {
				Logging.error(this, LogTag.GUIE, e.Message);
			}
		}
		
		//
		// Protected Methods
		//
		#region Protected Methods

		//
		// Event Handlers Communication
		// We define events in base so user has same input signals
		// for custom control and UserControl derived GraphEditorNode class
		protected void onDragAreaMouseDown(object sender, MouseButtonEventArgs e) {
			// Drag-area events are re-raised with the node as sender, so listeners get the node
			// rather than the inner element that was hit.
			if(NodeMouseDown != null) {
				NodeMouseDown(this, e);
			}
		}

		protected void onDragAreaMouseUp(object sender, MouseButtonEventArgs e) {
			if(NodeMouseUp != null) {
				NodeMouseUp(this, e);
			}
		}

		protected void onDragAreaMouseMove(object sender, MouseEventArgs e) {
			if(NodeMouseMove != null) {
				NodeMouseMove(this, e);
			}
		}
		
		/// <summary>
		/// Connector events keep the connector as sender, which gives listeners its type,
		/// signalIndex and parentNode.
		/// </summary>
		protected void onConnectorMouseDown(object sender, MouseButtonEventArgs e) {
			if(ConnectorMouseDown != null) {
				ConnectorMouseDown(sender, e);
			}
		}

		protected void onConnectorMouseUp(object sender, MouseButtonEventArgs e) {
			if(ConnectorMouseUp != null) {
				ConnectorMouseUp(sender, e);
			}
		}
		
		protected void onConnectorMouseLeave(object sender, MouseEventArgs e) {
			if(ConnectorMouseLeave != null) {
				ConnectorMouseLeave(sender, e);
			}
		}
		
		protected void onConnectorMouseEnter(object sender, MouseEventArgs e) {
			if(ConnectorMouseEnter != null) {
				ConnectorMouseEnter(sender, e);
			}
		}
		
		/// <summary>
		/// Hooked on the node's own MouseEnter and MouseLeave, so sender here is the node itself.
		/// </summary>
		protected void onMouseLeave(object sender, MouseEventArgs e) {
			if(NodeMouseLeave != null) {
				NodeMouseLeave(sender, e);
			}
		}
		
		protected void onMouseEnter(object sender, MouseEventArgs e) {
			if(NodeMouseEnter != null) {
				NodeMouseEnter(sender, e);
			}
		}
		
		/// <summary>
		/// Only the resizer built in addResizer is wired to this handler, and the resizer stays the
		/// sender.
		/// </summary>
		private void onResizerClick(object sender, RoutedEventArgs e) {
			if(ResizerClick != null) {
				ResizerClick(sender, e);
			}
		}

		#endregion
	}
}
