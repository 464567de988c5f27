/*
 * Extension helpers for UI elements: they read and write an element's Canvas left/top position and
 * its Panel z-index, and restore a modifiable element's z-index from the value its stimulus
 * content holds.
 */
using System.Windows;
using System.Windows.Controls;
using cydetra.gui.stimulus;

namespace cydetra.gui.design
{
    public static class UIElementExtensions
    {
        public static void setPositionOnCanvas(this UIElement element, Point pos)
        {
            Canvas.SetLeft(element, pos.X);
            Canvas.SetTop(element, pos.Y);
        }

        /// <summary>
        /// Canvas.GetLeft and Canvas.GetTop return NaN for an element whose position was never set,
        /// so the point can hold NaN coordinates.
        /// </summary>
        public static Point getPositionOnCanvas(this UIElement element)
        {
            return new Point(Canvas.GetLeft(element),Canvas.GetTop(element));
        }

        public static void setZIndexInPanel(this UIElement elment, int zIndex)
        {
            Panel.SetZIndex(elment, zIndex);
        }

        /// <summary>
        /// Puts the element back at the z-index stored in its stimulusContent, undoing any
        /// temporary value set through setZIndexInPanel.
        /// </summary>
        public static void resetZIndexInPanel(this ModifiableElement element)
        {
            Panel.SetZIndex(element, element.stimulusContent.zIndex);
        }

        public static int getZIndexInPanel(this UIElement element)
        {
            return Panel.GetZIndex(element);
        }
    }
}
