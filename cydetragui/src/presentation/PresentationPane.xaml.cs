using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using cydetra.gui.project;

using core;
using core.project;
using cydetra.gui.stimulus;
using cydetra.gui.design;

namespace cydetra.gui.presentation
{
    public class PresentationPane : BaseStimulusContentPane
    {
        /// <summary>
        /// creates a new preview pane
        /// </summary>
        public PresentationPane() : base(false, false, new PresentationContentElementFactory() { elementsAreDraggable = false, elementsAreResizable = false, elementsAreHitTestVisible = true, contentIsEditable=false, elementsAreInteractive=true, elementsMayChangeOverTime=false })
        {
        }
        /// <summary>
        /// reloads only the stimulus content of a node
        /// the node's legend is re-initialized too as child instances of a stimulus are linked to their respective legend instances
        /// </summary>
        public void initStimulusContent(NodeStimulus node)
        {
            //refreshes the stimulus and the legend, do not use with groups
            if (activeNode == null || activeNode != node)
            {
                updateActiveNode(node);
                initNodeContent();
            }
        }

        protected override void onElementMouseButtonDown(object sender, ModifiableElement.CustomButtonEventArgs e)
        {
        }

        protected override void onElementMouseButtonUp(object sender, ModifiableElement.CustomButtonEventArgs e)
        {
        }

        protected override void onElementMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        protected override void onElementMove(object sender, ModifiableElement.CustomMoveEventArgs e)
        {
        }

        protected override void onPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
        }
    }
}
