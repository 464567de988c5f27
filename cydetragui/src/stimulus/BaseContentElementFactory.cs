/*
 * Builds the controls for the stimulus contents and wraps each one in a ModifiableElement. The
 * panes set the flags (drag, resize, hit testing, editing, interaction, change over time) and the
 * current canvas size before each build; the subclasses for the designer, the presentation window
 * and the replay choose what AOIs and screen recordings look like.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using core.presentation;
using core.project;
using core.settings;
using core.util;
using core.vecmath;
using cydetra.gui.design;

namespace cydetra.gui.stimulus
{
    public abstract class BaseContentElementFactory
    {
        public bool elementsAreDraggable { get; set; }
        public bool elementsAreResizable { get; set; }
        public bool elementsAreHitTestVisible { get; set; } = true;
        public bool contentIsEditable { get; set; }
        public bool elementsAreInteractive { get; set; }
        public bool elementsMayChangeOverTime { get; set; }

        /// <summary>
        /// Current canvas size in pixels; the elements are scaled from the default stimulus size to it.
        /// </summary>
        public double elementWidth { get; set; }
        public double elementHeight { get; set; }

        public BaseContentElement createContentControl(StimulusContent content, DataManager datamanager)
        {
            return (BaseContentElement)createContentControlImpl((dynamic)content, datamanager);
        }

        public ModifiableElement createModifiableElement(BaseContentElement contentControl, StimulusContent content)
        {
            ModifiableElement element = new ModifiableElement()
            {
                stimulusContent = content,
                name = content.name,
                ChangableOverTime = elementsMayChangeOverTime
            };
            element.child = contentControl;
            contentControl.parent = element;
            element.setChild(contentControl);
            // the resize handles stay above the content, so they can be grabbed
            Panel.SetZIndex(contentControl, -1);

            element.draggable = content.overrideDraggable ?? elementsAreDraggable;
            element.resizable = content.overrideResizable ?? elementsAreResizable;

            // same placement as when the canvas changes its size
            Rect2d rectPx = new PxConverter(new Rect2d(0, 0, Default.StimulusWidth, Default.StimulusHeight)).toPx(content.rect);
            if (0.0 < elementWidth && 0.0 < elementHeight)
            {
                content.scale.X = elementWidth / Default.StimulusWidth;
                content.scale.Y = elementHeight / Default.StimulusHeight;
            }
            element.SetScale(rectPx.w, rectPx.h, content.scale.X, content.scale.Y);
            Canvas.SetLeft(element, rectPx.x * content.scale.X);
            Canvas.SetTop(element, rectPx.y * content.scale.Y);
            return element;
        }

        protected virtual BaseContentElement createContentControlImpl(StimulusContentText text, DataManager datamanager)
        {
            return new RichTextElement(text.makeFlowDocument(), contentIsEditable) { IsHitTestVisible = elementsAreHitTestVisible };
        }

        protected virtual BaseContentElement createContentControlImpl(StimulusContentQuestion question, DataManager datamanager)
        {
            return new QuestionElement(question, contentIsEditable, contentIsEditable, elementsAreInteractive)
            {
                AnswerOrientation = question.orientation,
                IsHitTestVisible = elementsAreHitTestVisible
            };
        }

        protected virtual BaseContentElement createContentControlImpl(StimulusContentImage image, DataManager datamanager)
        {
            return new ImageElement(elementsAreInteractive)
            {
                Source = datamanager.load<BitmapImage>(image),
                MarkerCount = image.markerCount,
                IsHitTestVisible = elementsAreHitTestVisible
            };
        }

        protected virtual BaseContentElement createContentControlImpl(StimulusContentVideo video, DataManager datamanager)
        {
            return new VideoElement(Serializer.getFullPath(video.resource.projectRelPath)) { IsHitTestVisible = elementsAreHitTestVisible };
        }

        protected virtual BaseContentElement createContentControlImpl(StimulusContentRectangle rectangle, DataManager datamanager)
        {
            return new RectangleElement() { IsHitTestVisible = elementsAreHitTestVisible };
        }

        /// <summary>
        /// There is no ellipse element; an ellipse of an older project is shown as a rectangle.
        /// </summary>
        protected virtual BaseContentElement createContentControlImpl(StimulusContentEllipse ellipse, DataManager datamanager)
        {
            return new RectangleElement() { IsHitTestVisible = elementsAreHitTestVisible };
        }

        /// <summary>
        /// AOIs stay hit-testable: they are moved, resized and renamed in the designer and in the replay.
        /// </summary>
        protected virtual BaseContentElement createContentControlImpl(StimulusContentAoi aoi, DataManager datamanager)
        {
            Brush brush = AnalysisUtil.getBrush(aoi);
            Brush background = brush.Clone();
            background.Opacity = 0.5;
            background.Freeze();
            return new AoiElement()
            {
                Text = aoi.name,
                BackgroundBrush = background,
                BorderStrokeBrush = brush,
                ForegroundBrush = AnalysisUtil.getForegroundBrush(brush)
            };
        }

        protected abstract BaseContentElement createContentControlImpl(StimulusContentScreenRecording stimulusContent, DataManager datamanager);

        protected virtual BaseContentElement createContentControlImpl(StimulusContent content, DataManager datamanager)
        {
            throw new NotImplementedException(content.GetType().Name);
        }
    }
}
