/*
 * Common base of everything shown on a stimulus canvas (design pane, presentation window and
 * replay). The wrapping ModifiableElement forwards sizing, edit mode and playback calls to it;
 * isEnabled, enable and disable are the in-place edit mode, not UIElement.IsEnabled. Playback and
 * recording selection default to doing nothing, since images, texts and AOIs have no time.
 */
using System;
using System.Windows.Controls;
using core.project;

namespace cydetra.gui.stimulus
{
    public abstract class BaseContentElement : UserControl
    {
        /// <summary>
        /// The element wrapping this control; set by the element factory.
        /// </summary>
        public ModifiableElement parent;

        /// <summary>
        /// Id of the recording an analysis overlay belongs to.
        /// </summary>
        public int ID { get; set; }

        public abstract bool isEnabled { get; }

        public abstract void enable();
        public abstract void disable();

        public abstract void setScale(double newWidth, double newHeight, double scaleX, double scaleY);
        public abstract void setWidth(double newWidth, double scaleX);
        public abstract void setHeight(double newHeight, double scaleY);

        public virtual bool isAnimated => false;
        public virtual bool isAnimationPlaying => false;

        public virtual void play(TimeSpan? timespan = null)
        {
        }

        public virtual void pause(TimeSpan? timespan = null)
        {
        }

        public virtual void togglePlayPause()
        {
        }

        public virtual void setTime(TimeSpan timespan)
        {
        }

        public virtual void setTimeInterval(TimeSpan start, TimeSpan stop)
        {
        }

        public virtual void selectRecording(Recording recording, bool selected)
        {
        }
    }
}
