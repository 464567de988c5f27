/*
 * Stimulus element that shows nothing and ignores every enable, disable and sizing request.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace cydetra.gui.stimulus
{
    /// <summary>
    /// EmptyElement
    /// </summary>
    public partial class EmptyElement : BaseContentElement
    {
        /// <summary>
        /// Fixed to false, so enable() never changes it.
        /// </summary>
        public override bool isEnabled => false;

        public override void enable()
        {

        }

        public override void disable()
        {

        }

        /// <summary>
        /// Sizing calls do nothing; there is no content to size.
        /// </summary>
        public override void setScale(double newWidth, double newHeight, double scaleX, double scaleY)
        {
           
        }
        public override void setWidth(double newWidth, double scaleX)
        {

        }
        public override void setHeight(double newHeight, double scaleY)
        {
           
        }




        public EmptyElement()
        {
            // Loads the paired markup, which declares no children.
            InitializeComponent();
        }

    }
}
