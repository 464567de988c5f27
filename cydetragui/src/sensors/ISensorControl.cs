/*
 * Declares a single method for switching a sensor control off.
 */
using cydetra.gui;

namespace cydetra.gui.sensors
{
    internal interface ISensorControl
    {
        void disable();
    }
}
