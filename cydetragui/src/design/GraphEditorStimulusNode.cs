/*
 * Marks stimulus nodes in the graph editor as editable and removable.
 */
namespace cydetra.gui.design {
    public class GraphEditorStimulusNode : GraphEditorGenericNode  {
        public override bool isEditable => true;
        public override bool isRemovable => true;
    }
}
