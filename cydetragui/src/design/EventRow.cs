/*
 * A row of the event list of the experiment design control; the list is kept but no row is ever
 * created or shown (the add button is never put on screen).
 */
using System.Windows.Controls;

namespace cydetra.gui.design
{
    public class EventRow : UserControl
    {
    }
}
