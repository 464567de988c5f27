/*
 * Connection point on a graph editor node, either input or output, whose mouse-button handlers
 * re-raise as events with the connector itself as sender.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;



namespace cydetra.gui.design {
	public partial class GraphEditorNodeConnector : UserControl {
		
		public enum ConnectorType {
			input,
			output
		}
		
		public ConnectorType type;
		public GraphEditorNode parentNode;
		public GraphEditorControl.ConnectionLine connectionLine;
		
		/// <summary>
		/// -1 means no signal, as for input connectors; outputs get their index from
		/// GraphEditorNode.addOutputConnector.
		/// </summary>
		public int signalIndex = -1;
		
		public event EventHandler<MouseButtonEventArgs> ConnectorMouseDown;
		public event EventHandler<MouseButtonEventArgs> ConnectorMouseUp;
		
		
		public GraphEditorNodeConnector()
		{
			InitializeComponent();
		}

		private void onConnectorMouseDown(object sender, MouseButtonEventArgs e) {
			if(ConnectorMouseDown != null) {
				ConnectorMouseDown(this, e);
			}
		}

		private void onConnectorMouseUp(object sender, MouseButtonEventArgs e) {
			if(ConnectorMouseUp != null) {
				ConnectorMouseUp(this, e);
			}
		}
	}
}
