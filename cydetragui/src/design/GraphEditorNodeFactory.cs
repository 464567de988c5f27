using System;
using System.Windows.Controls;

using core.util;
using core.project;


namespace cydetra.gui.design {
    
    /// <summary>
    /// Manages instantiation of GraphEditorNode based on Nodes.
    /// <para />
    /// Provides a facility for creating a new GraphEditorNode from a Node.
    /// </summary>
    public static class GraphEditorNodeFactory {
        
        /// <summary>
        /// Create a new GraphEditorNode for a node.
        /// </summary>
        public static GraphEditorNode createFor(Node node) {
			GraphEditorNode ed_n = createFor_impl((dynamic)node);

			ed_n.nodeName = node.name;
			ed_n.nodeID = node.id;

			return ed_n;
		}
		
		//
		// Private Static Methods
		//
		#region Private Static Methods
		
        /// <summary>
        /// Create a new GraphEditorNode for a node (base class).
        /// </summary>
        private static GraphEditorNode createFor_impl(Node node) {
			Assert.assert(false, "Base class node has no representation.");
			throw new InvalidOperationException();
		}
		
        /// <summary>
        /// Create a new GraphEditorNode for a NodeStart.
        /// </summary>
        private static GraphEditorNode createFor_impl(NodeStart node) {
			GraphEditorFrameNode editor_node = new GraphEditorFrameNode {
				iconUri = new Uri("/res/start3_black-30px30px.png", UriKind.Relative),
			};
			editor_node.init(false, false);

			for(int ii = 0; ii < node.numSignals; ii++)
				editor_node.addOutputConnector(ii);

			Panel.SetZIndex(editor_node, 10);

			return editor_node;
		}
		
        /// <summary>
        /// Create a new GraphEditorNode for a NodeEnd.
        /// </summary>
        private static GraphEditorNode createFor_impl(NodeEnd node) {
			GraphEditorFrameNode editor_node = new GraphEditorFrameNode {
				iconUri = new Uri("/res/end3_black-30px30px.png", UriKind.Relative),
			};
			editor_node.init(false, false);

			editor_node.addInputConnector();

			Panel.SetZIndex(editor_node, 10);
			
			return editor_node;
		}
		
        /// <summary>
        /// Create a new GraphEditorNode for a NodeStimulus.
        /// <para />
        /// Pure NodeStimulus nodes have no representation;
        /// they are expected as VersionedNodeStimulus instead.
        /// </summary>
        private static GraphEditorNode createFor_impl(NodeStimulus node) {
			Assert.assert(false, "Refactored such that ExperimentSetup.nodes must not contain pure NodeStimulus anymore.");
			throw new InvalidOperationException();
		}
		
        /// <summary>
        /// Create a new GraphEditorNode for a VersionedNodeStimulus.
        /// </summary>
        private static GraphEditorNode createFor_impl(VersionedNodeStimulus node) {
			Node version = node.getVersion(Node.For.Design);
			
			GraphEditorStimulusNode editor_node = new GraphEditorStimulusNode {
				iconUri = new Uri("/res/stimulus3_black-30px30px.png", UriKind.Relative),
			};
			
			editor_node.addInputConnector();
			
			for(int ii = 0; ii < version.numSignals; ii++)
				editor_node.addOutputConnector(ii);
			
			Panel.SetZIndex(editor_node, 10);
			
			return editor_node;
		}
		
        /// <summary>
        /// Create a new GraphEditorNode for a NodeRandomizer.
        /// </summary>
        private static GraphEditorNode createFor_impl(NodeRandomizer node) {
			GraphEditorRandomizerNode editor_node = new GraphEditorRandomizerNode {
				iconUri = new Uri("/res/randomizer_black-30px30px.png", UriKind.Relative),
			};
			
			editor_node.addInputConnector();
			for(int ii = 0; ii < node.numSignals; ii++)
				editor_node.addOutputConnector(ii);
			editor_node.addResizer();
			
			Panel.SetZIndex(editor_node, 9);
			
			return editor_node;
		}
		
        /// <summary>
        /// Create a new GraphEditorNode for a NodeETCalibration.
        /// </summary>
        private static GraphEditorNode createFor_impl(NodeETCalibration node) {
			GraphEditorGenericNode editor_node = new GraphEditorGenericNode {
				iconUri = new Uri("/res/calibration2_black-30px30px.png", UriKind.Relative),
			};
			editor_node.init(true, true);

			editor_node.addInputConnector();

			for(int ii = 0; ii < node.numSignals; ii++)
				editor_node.addOutputConnector(ii);

			Panel.SetZIndex(editor_node, 10);

			return editor_node;
		}
        
		#endregion
	}
}
