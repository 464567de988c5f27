/*
 * Declares AoiElement as a RectangleElement subclass whose only added member is an empty
 * constructor.
 */
using System.Windows;
using System.Windows.Controls;
using cydetra.gui.stimulus;
using Point = System.Windows.Point;

namespace cydetra.gui.design
{
    public class AoiElement : RectangleElement
    {
        public AoiElement()
        {
        }
    }
}
