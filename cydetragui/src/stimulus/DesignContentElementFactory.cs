/*
 * Element factory of the stimulus designer: AOIs as editable rectangles (base behaviour) and the
 * screen recording as a black area standing for the recorded screen.
 */
using core.project;

namespace cydetra.gui.stimulus
{
    public class DesignContentElementFactory : BaseContentElementFactory
    {
        protected override BaseContentElement createContentControlImpl(StimulusContentScreenRecording stimulusContent, core.presentation.DataManager datamanager)
        {
            return new VideoElement(string.Empty);
        }
    }
}
