/*
 * Holds the dispatcher priorities used for slide onset triggers and for observer annotation
 * updates.
 */
using System.Windows;
using System.Windows.Threading;

namespace cydetra.gui.util
{
    static public class UIProperties
    {
        public const DispatcherPriority SlideOnsetTriggerPriority = DispatcherPriority.Input;
        public const DispatcherPriority ObserverAnnotationsUpdatePriority = DispatcherPriority.Background;
    }
}
