/*
 * Non-editable, non-removable variant of the generic node; the factory uses it for start and end
 * nodes.
 */
using System.Windows;

using core;
using core.util;
using core.project;


namespace cydetra.gui.design {
	public class GraphEditorFrameNode : GraphEditorGenericNode {
		public override bool isEditable {
			get {
				return false;
			}
		}
		
		public override bool isRemovable {
			get {
				return false;
			}
		}
		
		public GraphEditorFrameNode() {
		}
	}
}
