/*
 * Hosts the editable stimulus canvas. It keeps a canvas letterboxed to the target aspect ratio
 * inside the control, builds one ModifiableElement per content of the active node through the
 * element factory, and keeps the node, the element map, the z-layering and the canvas children in
 * step. Content rectangles live in a normalised space whose vertical stimulus range is -1 to 1;
 * _initialSizePxConverter maps them to pixels at the default stimulus size, each content's scale
 * maps those pixels onto the current canvas, and _currentSizePxConverter maps pointer pixels back.
 * A mouse down on an element starts a drag or resize and opens a history sequence, each mouse move
 * goes through move or resizeElement, and mouse up closes the sequence. Every edit goes through a
 * set method that updates the content, tells the node, places the element, raises DesignUpdated
 * and records an undo/redo pair in _history, so setHistory must be called before any edit.
 */
using cydetra.gui.analysis;
using cydetra.gui.controls;
using cydetra.gui.design;
using cydetra.gui.stimulus;
using core.diagnostics;
using core.engine;
using core.presentation;
using core.project;
using core.settings;
using core.util;
using core.vecmath;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace cydetra.gui.project
{
    public abstract partial class BaseStimulusContentPane : UserControl
    {
        /// <summary>
        /// Bounds in normalised content space that a moved or resized element must stay inside: the
        /// stimulus area, horizontally ±TARGET_ASPECT_RATIO and vertically ±1, widened on every
        /// side by an offset.
        /// </summary>
        private static class Boundary
        {
            /// <summary>
            /// Declared above the rectangles because static readonly fields are initialised in
            /// textual order; the offsets below are compile-time constants and can sit anywhere.
            /// </summary>
            public static readonly double TARGET_ASPECT_RATIO = Default.StimulusWidth / Default.StimulusHeight;

            /// <summary>
            /// Normal elements may reach ELEMENT_SIZE_OFFSET past the stimulus edge, e.g.
            /// vertically from -1.2 to 1.2.
            /// </summary>
            private static readonly Rect ELEMENT_BOUNDARY = new Rect(
                    new Point(-TARGET_ASPECT_RATIO - ELEMENT_SIZE_OFFSET, -1.0 - ELEMENT_SIZE_OFFSET),
                    new Point(TARGET_ASPECT_RATIO + ELEMENT_SIZE_OFFSET, 1.0 + ELEMENT_SIZE_OFFSET));

            /// <summary>
            /// KPI elements get the wider KPI_SIZE_OFFSET margin, vertically from -2 to 2.
            /// </summary>
            private static readonly Rect KPI_BOUNDARY = new Rect(
                    new Point(-TARGET_ASPECT_RATIO - KPI_SIZE_OFFSET, -1.0 - KPI_SIZE_OFFSET),
                    new Point(TARGET_ASPECT_RATIO + KPI_SIZE_OFFSET, 1.0 + KPI_SIZE_OFFSET));

            /// <summary>
            /// Picks the KPI boundary when the element wraps a KPIElement and the normal one
            /// otherwise; the element and its child must be non-null.
            /// </summary>
            public static Rect selectFor(ModifiableElement element)
            {
                Assert.assert(element?.child != null);
                return (element.child is KPIElement) ? KPI_BOUNDARY : ELEMENT_BOUNDARY;
            }

            public const double ELEMENT_SIZE_OFFSET = 0.2;
            public const double KPI_SIZE_OFFSET = 1.0;
        }

        /// <summary>
        /// Kind of change reported through DesignUpdated.
        /// </summary>
        public enum DesignUpdate
        {
            ElementAdded,
            ElementRemoved,
            ElementChanged,
            NodeChanged
        }

        /// <summary>
        /// Payload of DesignUpdated; removeImpl sends it with element null, since the element is
        /// already off the canvas by then.
        /// </summary>
        public class UpdatedEventArgs : EventArgs
        {
            public DesignUpdate tag;
            public ModifiableElement element;
            public StimulusContent content;
        }

        public class ElementSelectedArgs : EventArgs
        {
            public ModifiableElement element;
        }

        /// <summary>
        /// Raised when an interactive question's selected answer changes, tagged with the node that
        /// was active at that moment.
        /// </summary>
        public class QuestionAnsweredArgs : EventArgs
        {
            public string answer;
            public Guid questionID;
            public string questionName;
            public Node emittingNode;
        }

        /// <summary>
        /// Marker move on an interactive image, carrying the position and index as the image
        /// element reported them.
        /// </summary>
        public class ImageMarkerPositionArgs : System.EventArgs
        {
            public int index;
            public Point relPosition;
            public Node node;
            public ImageElement.MarkerTag tag;
        }

        /// <summary>
        /// Node whose contents are on the canvas; null leaves the canvas empty, and the edit paths
        /// expect it to be set.
        /// </summary>
        public NodeStimulus activeNode { get; private set; }

        public event EventHandler<UpdatedEventArgs> DesignUpdated;
        public event EventHandler<ElementSelectedArgs> ElementSelected;
        public event EventHandler<QuestionAnsweredArgs> QuestionAnsweredEvent;
        public event EventHandler<ImageMarkerPositionArgs> ImageMarketPositionEvent;

        /// <summary>
        /// Element showing the resize handles; changed only through setActiveContentElement so that
        /// the handles and ElementSelected stay in step.
        /// </summary>
        public ModifiableElement activeElement { get; private set; }
        /// <summary>
        /// One element per content of the active node; its keys mirror the node's contents, the
        /// canvas children and the entries in _zLayering.
        /// </summary>
        protected Dictionary<StimulusContent, ModifiableElement> _contentToElementMap;

        /// <summary>
        /// Dashed vertical guides marking a centred 4:3 area, repositioned on every canvas resize.
        /// </summary>
        private Line _line3_4L;
        private Line _line3_4R;

        /// <summary>
        /// At most one of these is set between an element's mouse down and mouse up; while one is
        /// set, mouse moves drive move or resizeElement.
        /// </summary>
        protected bool _isDragging;
        protected bool _isResizing;
        /// <summary>
        /// Handle grabbed at mouse down, read by computeResizedRectPx and by mouse up; none when no
        /// gesture is running.
        /// </summary>
        private ModifiableElement.ModificationTask _task;
        /// <summary>
        /// Element position, size and pointer position on the canvas at mouse down; every move of
        /// the gesture is computed as an offset from these, not from the previous move.
        /// </summary>
        private Point _initialElementPosition;
        private Size _initialElementSize;
        private Point _initialClickPosition;

        /// <summary>
        /// Keeps the stacking order of the contents; the zIndex values written to contents come
        /// back from its update and setZIndex calls.
        /// </summary>
        private ZLayering _zLayering;
        /// <summary>
        /// Maps normalised content space to pixels at the fixed default stimulus size; an element's
        /// canvas position is this result times its content's scale.
        /// </summary>
        protected readonly PxConverter _initialSizePxConverter;
        /// <summary>
        /// Maps between normalised space and pixels of the current canvas; rebuilt on every control
        /// resize and null until the first one, so pointer handling needs a layout pass first.
        /// </summary>
        protected PxConverter _currentSizePxConverter;

        protected Canvas _stimulusCanvas;
        protected BaseContentElementFactory _elementFactory;
        protected DataManager _datamanager;
        /// <summary>
        /// Undo/redo store set through setHistory; every edit inserts into it with the undo action
        /// first and the redo action second.
        /// </summary>
        protected History _history;

        protected abstract void onPreviewMouseDown(object sender, MouseButtonEventArgs e);
        protected abstract void onElementMouseDoubleClick(object sender, MouseButtonEventArgs e);

        /// <summary>
        /// The two flags decide whether the host control lets the whole canvas be panned and
        /// zoomed; the factory builds the content controls and wrapping elements for every node
        /// shown.
        /// </summary>
        public BaseStimulusContentPane(bool draggableCanvas, bool resizableCanvas, BaseContentElementFactory elementFactory)
        {
            InitializeComponent();
            base.ClipToBounds = true;
            base.AllowDrop = false;

            activeElement = null;
            _task = ModifiableElement.ModificationTask.none;

            itemsScaleAndTranslate.setMovable(draggableCanvas);
            itemsScaleAndTranslate.setScalable(resizableCanvas);
            _zLayering = new ZLayering();

            // The stimulus canvas is the single item of the pan/zoom control, and its own size
            // changes rescale all elements.
            _stimulusCanvas = new Canvas();
            _stimulusCanvas.SizeChanged += onCanvasSizeChangedUpdateElements;
            itemsScaleAndTranslate.Items.Add(_stimulusCanvas);

            _elementFactory = elementFactory;
            // Created with this control's Dispatcher and handed to every content control the
            // factory makes.
            _datamanager = new DataManager(Dispatcher);
            _contentToElementMap = new Dictionary<StimulusContent, ModifiableElement>();

            _line3_4L = new Line()
            {
                Stroke = Brushes.DarkGray,
                StrokeThickness = 2,
                StrokeDashArray = new DoubleCollection() { 10, 4 }
            };

            _line3_4R = new Line()
            {
                Stroke = Brushes.DarkGray,
                StrokeThickness = 2,
                StrokeDashArray = new DoubleCollection() { 10, 4 }
            };

            // The lowest possible z-index pushes the guides below the elements once they are added
            // to the canvas.
            _line3_4L.setZIndexInPanel(-Int32.MaxValue);
            _line3_4R.setZIndexInPanel(-Int32.MaxValue);

            // Reference pixel space: normalised rects map to pixels of a canvas with the default
            // stimulus width and height.
            _initialSizePxConverter = new PxConverter(
                new Rect2d(0, 0, Default.StimulusWidth, Default.StimulusHeight));
        }

        public void setHistory(History history)
        {
            _history = history;
        }

        /// <summary>
        /// The content must be on the canvas; a missing key fails the assert and then the
        /// dictionary lookup throws.
        /// </summary>
        public ModifiableElement getContentElement(StimulusContent content)
        {
            Assert.assert(_contentToElementMap.ContainsKey(content));
            return _contentToElementMap[content];
        }

        /// <summary>
        /// Selecting the current element again returns before anything happens, so ElementSelected
        /// fires only on real changes; passing null deselects, hides the handles and still raises
        /// the event.
        /// </summary>
        public void setActiveContentElement(ModifiableElement element)
        {
            if (object.ReferenceEquals(activeElement, element)) return;

            activeElement?.hideResizeModifier();
            activeElement = element;
            activeElement?.showResizeModifier();

            ElementSelected?.Invoke(this, new ElementSelectedArgs() { element = this.activeElement });
        }

        protected void notifyDesignUpdate(UpdatedEventArgs updateArgs)
        {
            DesignUpdated?.Invoke(this, updateArgs);
        }

        /// <summary>
        /// Passing null clears the node and skips the prefetch.
        /// </summary>
        protected void updateActiveNode(NodeStimulus node)
        {
            activeNode = node;
            if (node != null)
            {
                // fetch potential data for diagnose, and improve time for creating content
                _datamanager.prefetch(node);
            }
        }

        public void updateDisplaySize(DisplaySettings display)
        {
            // Dividing by DpiScale gives WPF device-independent units, e.g. a 3840×2160 resolution
            // at scale 2 gives a 1920×1080 canvas.
            _stimulusCanvas.Width = display.Resolution.Width / display.DpiScale;
            _stimulusCanvas.Height = display.Resolution.Height / display.DpiScale;
        }

        /// <summary>
        /// Handlers are unhooked before the map is cleared so the dropped elements stop calling
        /// into this pane.
        /// </summary>
        protected void clearCanvas()
        {
            foreach (var element in _contentToElementMap.Values)
            {
                Assert.assert(element is ModifiableElement);
                this.disconnectFrom(element as ModifiableElement);
            }
            _contentToElementMap.Clear();
            _stimulusCanvas.Children.Clear();
            _zLayering.clear();
            Assert.assert(_contentToElementMap.Count == 0);
        }

        // === Data update ===

        protected void initNodeContent()
        {
            // The factory takes the current canvas size before any element is built, so new
            // elements match what is on screen.
            _elementFactory.elementWidth = _stimulusCanvas.ActualWidth;
            _elementFactory.elementHeight = _stimulusCanvas.ActualHeight;

            clearCanvas();
            // A null node leaves an empty canvas with the previous background.
            if (activeNode == null) return;

            _stimulusCanvas.Background = new SolidColorBrush(activeNode.backgroundColor);
            _stimulusCanvas.Background.Freeze();

            // One element per content in the node's order; a content whose element fails is logged
            // inside addToCanvas and left off the canvas.
            foreach (var content in activeNode.contents)
            {
                BaseContentElement contentControl = _elementFactory.createContentControl(content, this._datamanager);
                Assert.assert(contentControl != null);
                addToCanvas(contentControl, content);
            }
        }

        /// <summary>
        /// Has to be called again after each clearCanvas, since clearing the canvas children
        /// removes the guides too.
        /// </summary>
        protected void addHelperLines_4_3()
        {
            _stimulusCanvas.Children.Add(_line3_4L);
            _stimulusCanvas.Children.Add(_line3_4R);
        }

        /** Returns null if failure */
        protected ModifiableElement addToCanvas(BaseContentElement contentControl, StimulusContent content)
        {
            _elementFactory.elementWidth = _stimulusCanvas.ActualWidth;
            _elementFactory.elementHeight = _stimulusCanvas.ActualHeight;

            ModifiableElement element;
            try
            {
                element = _elementFactory.createModifiableElement(contentControl, content);
            }
            catch (System.Exception e)
            {
                // An unimplemented factory path fails the assert; any other exception only drops
                // this element.
                Assert.assert(!(e is System.NotImplementedException));
                Logging.error(this, LogTag.UI, "Failure creating UI element: " + e.Message + ".");
                return null;
            }

            // Each content may appear once; re-adding after removeImpl works because removal
            // deletes the key.
            Assert.assert(!_contentToElementMap.ContainsKey(content));
            this.connectWith(element);
            _contentToElementMap.Add(content, element);
            _stimulusCanvas.Children.Add(element);
            _zLayering.add(content);

            element.resetZIndexInPanel();

            return element;
        }

        // === Operations ===

        public void addStimulusContent(StimulusContent content)
        {
            if (addImpl(content) != null)
            {
                int newZIndex = content.zIndex;
                void redo()
                {
                    Assert.assert(addImpl(content) != null);
                    setZIndex(content, newZIndex);
                }

                _history.insert(new StimulusDesignHistoryEntry(() => removeImpl(content), redo));
            }
        }

        /// <summary>
        /// Adds the content to the node before building its element and removes it again if the
        /// element can't be made, so node and canvas hold the same contents. On success the new
        /// element becomes active and ElementAdded is raised.
        /// </summary>
        private ModifiableElement addImpl(StimulusContent content)
        {
            activeNode.addContent(content);
            BaseContentElement contentControl = _elementFactory.createContentControl(content, _datamanager);
            Assert.assert(contentControl != null);
            ModifiableElement modifiableElement = addToCanvas(contentControl, content);
            if (modifiableElement == null)
            {
                activeNode.removeContent(content);
                this.setActiveContentElement(null);
                return null;
            }

            this.setActiveContentElement(modifiableElement);
            notifyDesignUpdate(new UpdatedEventArgs()
            {
                tag = DesignUpdate.ElementAdded,
                element = modifiableElement,
                content = content
            });

            return modifiableElement;
        }

        public void removeAll()
        {
            // Iterates a copy because each remove deletes from the map; every removal becomes its
            // own history entry.
            foreach(var kvp in _contentToElementMap.ToList())
            {
                remove(kvp.Value);
            }
        }

        public void remove(ModifiableElement element)
        {
            if (!ApplicationEngine.instance.isLicensed()) return;
            if (_isDragging || _isResizing) return;

            StimulusContent content = element.stimulusContent;
            // Kept because removeImpl resets the content's zIndex to BaseZIndex; undo re-adds the
            // content and puts it back at this index.
            int lastZIndex = content.zIndex;
            removeImpl(content);
            Assert.assert(content.zIndex == content.BaseZIndex);
            
            void redo()
            {
                Assert.assert(addImpl(content) != null);
                setZIndex(content, lastZIndex);
            }
            
            // The re-adding action sits in the undo position and removeImpl in the redo position.
            _history.insert(new StimulusDesignHistoryEntry(redo, () => removeImpl(content)));
        }

        /// <summary>
        /// Reverses addImpl: drops the content from node, canvas, map and layering, re-applies
        /// z-indices to the remaining elements, clears the selection, and resets the content's
        /// zIndex so a later re-add starts from its base value.
        /// </summary>
        private void removeImpl(StimulusContent contentToBeRemoved)
        {
            Assert.assert(_contentToElementMap.ContainsKey(contentToBeRemoved));

            activeNode.removeContent(contentToBeRemoved);
            ModifiableElement elementToBeRemoved = getContentElement(contentToBeRemoved);
            _stimulusCanvas.Children.Remove(elementToBeRemoved);
            _contentToElementMap.Remove(contentToBeRemoved);

            _zLayering.remove(contentToBeRemoved);
            this.resetZIndexes();

            this.setActiveContentElement(null);

            contentToBeRemoved.zIndex = contentToBeRemoved.BaseZIndex;
            Assert.assert(!_contentToElementMap.ContainsKey(contentToBeRemoved));
            notifyDesignUpdate(new UpdatedEventArgs()
            {
                tag = DesignUpdate.ElementRemoved,
                element = null,
                content = contentToBeRemoved
            });
        }

        public void nodePlay(TimeSpan tsStart)
        {
            // Forwards to every element's child; elements without a child are skipped.
            foreach (var modifiable in _contentToElementMap.Values)
            {
                if (modifiable is ModifiableElement mod) mod.child?.play(tsStart);
            }
        }

        public void nodePause()
        {
            foreach (var modifiable in _contentToElementMap.Values)
            {
                if (modifiable is ModifiableElement mod) mod.child?.pause();
            }
        }

        /// <summary>
        /// The toggle is collective: if any animated child is paused, all animated children play,
        /// and only when all of them are playing do they all pause. E.g. two videos, one playing
        /// and one paused, both end up playing.
        /// </summary>
        public void nodeTogglePlayPause()
        {
            bool shouldPlay = false;
            foreach (var modifiable in _contentToElementMap.Values)
            {
                if (modifiable is ModifiableElement mod)
                {
                    if (mod.child != null && mod.child.isAnimated)
                    {
                        shouldPlay = shouldPlay || !mod.child.isAnimationPlaying;
                    }
                }
            }

            foreach (var modifiable in _contentToElementMap.Values)
            {
                if (modifiable is ModifiableElement mod)
                {
                    if (mod.child != null && mod.child.isAnimated)
                    {
                        if (shouldPlay) mod.child.play();
                        else mod.child.pause();
                    }
                }
            }
        }

        protected void nodeSetTime(TimeSpan timespan)
        {
            // Seeks every child to the same offset.
            foreach (var modifiable in _contentToElementMap.Values)
            {
                if (modifiable is ModifiableElement mod) mod.child?.setTime(timespan);
            }
        }

        protected void nodeSetTimeInterval(TimeSpan start, TimeSpan stop)
        {
            foreach (var modifiable in _contentToElementMap.Values)
            {
                if (modifiable is ModifiableElement mod) mod.child?.setTimeInterval(start, stop);
            }
        }

        public void selectRecording(Recording recording, bool isActive)
        {
            // Leaves every child untouched unless the recording holds an EventSampleNode for this
            // node's id and exact version, so recordings of other nodes or of other versions of
            // this one change nothing.
            if(recording.events.FirstOrDefault(evSample => evSample is EventSampleNode && evSample.nodeID == activeNode.id && evSample.nodeVersion == activeNode.version) == null)
            {
                return;
            }
  
            foreach (var (contentOnNode, containerElement) in _contentToElementMap)
            {
                Assert.assert(containerElement.child != null);
                containerElement.child.selectRecording(recording, isActive);
            }
        }

        /// <summary>
        /// Which handlers are wired depends on the factory: editable factories report text and
        /// answer edits, interactive ones report answer selections and marker moves. Mouse and
        /// double-click handlers are wired for every element.
        /// </summary>
        private void connectWith(ModifiableElement element)
        {
            if (_elementFactory.contentIsEditable)
            {
                if (element.child is RichTextElement) ((RichTextElement)element.child).TextChanged += onTextElementChanged;
                if (element.child is QuestionElement)
                {
                    var textContent = (QuestionElement)element.child;
                    textContent.TextChanged += onTextElementChanged;
                    textContent.AnswerTextChanged += onAnswerElementChanged;
                }
            }

            if (_elementFactory.elementsAreInteractive)
            {
                if (element.child is QuestionElement) ((QuestionElement)element.child).ButtonSelectionChanged += onButtonSelectionChanged;
                if (element.child is ImageElement) ((ImageElement)element.child).MarkerPositionEvent += onMarkerPositionChanged;
            }

            element.ElementMouseButtonDownEvent += onElementMouseButtonDown;
            element.ElementMouseButtonUpEvent += onElementMouseButtonUp;
            element.ElementMoveEvent += onElementMove;

            element.MouseDoubleClick += onElementMouseDoubleClick;
        }

        /// <summary>
        /// Unhooks every handler connectWith may have added, whatever the factory flags; removing a
        /// handler that was never added has no effect on a C# event.
        /// </summary>
        private void disconnectFrom(ModifiableElement element)
        {
            if (element.child is RichTextElement) ((RichTextElement)element.child).TextChanged -= onTextElementChanged;
            if (element.child is QuestionElement)
            {
                var textContent = (QuestionElement)element.child;
                textContent.TextChanged -= onTextElementChanged;
                textContent.AnswerTextChanged -= onAnswerElementChanged;
                textContent.ButtonSelectionChanged -= onButtonSelectionChanged;
            }

            if (element.child is ImageElement) ((ImageElement)element.child).MarkerPositionEvent -= onMarkerPositionChanged;

            element.MouseDoubleClick -= onElementMouseDoubleClick;
            element.ElementMouseButtonDownEvent -= onElementMouseButtonDown;
            element.ElementMouseButtonUpEvent -= onElementMouseButtonUp;
            element.ElementMoveEvent -= onElementMove;
        }

        /// <summary>
        /// Relative move: d is added to the content's current top-left in normalised space, and the
        /// absolute overload then clamps, snaps and records it.
        /// </summary>
        public void move(ModifiableElement element, Vector2d d)
        {
            Point2d topLeft = element.stimulusContent.rect.getTopLeft();
            this.move(element, topLeft + d);
        }

        /// <summary>
        /// Each call records one history entry; during a drag these accumulate inside the sequence
        /// opened on mouse down.
        /// </summary>
        public void move(ModifiableElement element, Point2d newRelativePosition)
        {
            Assert.assert(element != null);
            if (!ApplicationEngine.instance.isLicensed()) return;
            if (_isResizing) return;

            var content = element.stimulusContent;
            Point2d newPositionS = newRelativePosition;
            Point2d currentPositionS = content.rect.getTopLeft();

            var bb = Boundary.selectFor(element);
            // Clamps the top-left so the whole rectangle stays inside the boundary, e.g. a normal
            // element with h = 0.5 gets y limited to -1.2..0.7.
            newPositionS.x = Math.Clamp(newPositionS.x, bb.Left, bb.Right - content.rect.w);
            newPositionS.y = Math.Clamp(newPositionS.y, bb.Top, bb.Bottom - content.rect.h);

            // Snapping tests the centre x + w/2: with w = 0.4 and x = -0.18 the centre lies at
            // 0.02, within 0.05, so x becomes -0.2 and the centre sits exactly on 0. Area elements
            // are never snapped.
            if (!(element.child is AoiElement))
            {
                const double helpSnapSize = 0.05;
                if (Math.Abs(newPositionS.x + content.rect.w * 0.5) < helpSnapSize) newPositionS.x = -content.rect.w * 0.5;
                if (Math.Abs(newPositionS.y + content.rect.h * 0.5) < helpSnapSize) newPositionS.y = -content.rect.h * 0.5;
            }

            // The previous position was read before this call, so undo returns to it.
            this.setPosition(content, newPositionS);

            _history.insert(new StimulusDesignHistoryEntry(
                () => this.setPosition(content, currentPositionS),
                () => this.setPosition(content, newPositionS)));
        }

        /// <summary>
        /// Writes the top-left into the content, tells the node, and places the element at the
        /// reference pixel position times the content's scale; the size stays untouched.
        /// </summary>
        private void setPosition(StimulusContent content, Point2d newRelativePosition)
        {
            var element = this.getContentElement(content);
            content.rect.x = newRelativePosition.x;
            content.rect.y = newRelativePosition.y;

            this.activeNode.updateStimulusStateFor(content);

            Point2d newPositionPx = _initialSizePxConverter.toPx(newRelativePosition);
            element.setPositionOnCanvas(new Point(newPositionPx.x * content.scale.X, newPositionPx.y * content.scale.Y));

            notifyDesignUpdate(new UpdatedEventArgs()
            {
                tag = DesignUpdate.ElementChanged,
                element = element,
                content = content
            });
        }

        /// <summary>
        /// The layering computes the new index; when it is unchanged (e.g. raising the element
        /// already on top) nothing is notified or recorded. Otherwise every element re-reads its
        /// z-index, not only this one.
        /// </summary>
        public void changeZIndex(ModifiableElement element, ZLayering.ZIndexChange zChange)
        {
            var content = element.stimulusContent;
            int currentZIndex = content.zIndex;
            int newZIndex = _zLayering.update(content, zChange);
            if (currentZIndex != newZIndex)
            {
                this.activeNode.updateStimulusStateFor(content);
                this.resetZIndexes();

                notifyDesignUpdate(new UpdatedEventArgs()
                {
                    tag = DesignUpdate.ElementChanged,
                    element = element,
                    content = content
                });

                _history.insert(new StimulusDesignHistoryEntry(
                    () => this.setZIndex(content, currentZIndex),
                    () => this.setZIndex(content, newZIndex)));
            }
        }

        /// <summary>
        /// Used by undo/redo and re-adding; the layering returns the index it actually applied, and
        /// only a real change is propagated.
        /// </summary>
        private void setZIndex(StimulusContent content, int newZIndex)
        {
            int currentZIndex = content.zIndex;
            newZIndex = _zLayering.setZIndex(content, newZIndex);
            if (currentZIndex != newZIndex)
            {
                this.activeNode.updateStimulusStateFor(content);
                this.resetZIndexes();

                notifyDesignUpdate(new UpdatedEventArgs()
                {
                    tag = DesignUpdate.ElementChanged,
                    element = this.getContentElement(content),
                    content = content
                });
            }
        }

        /// <summary>
        /// Re-applies the layering's indices to every element on the canvas.
        /// </summary>
        private void resetZIndexes()
        {
            foreach (var element in _contentToElementMap.Values)
            {
                (element as ModifiableElement)?.resetZIndexInPanel();
            }
        }

        /// <summary>
        /// Clips the requested normalised rect against the boundary and minimum size, applies it
        /// and records one entry whose undo is the rect before this call, so within a gesture each
        /// step undoes to the previous step.
        /// </summary>
        public void resizeElement(ModifiableElement element, Rect2d newRelativeSizeRect)
        {
            var content = element.stimulusContent;
            var currentRectS = content.rect;
            var newRectS = clipToBoundaries(newRelativeSizeRect, element);
            
            this.setSizeRect(content, newRectS);

            _history.insert(new StimulusDesignHistoryEntry(
                () => this.setSizeRect(content, currentRectS),
                () => this.setSizeRect(content, newRectS)));
        }

        /// <summary>
        /// Keeps three views of the size in step: the normalised rect, sizePx at reference
        /// resolution, and the element's canvas position and size, which are reference pixels times
        /// the content's scale.
        /// </summary>
        private void setSizeRect(StimulusContent content, Rect2d newRelRect)
        {
            // A negative width or height here fails the asserts; clipToBoundaries floors both at
            // zero beforehand.
            var newRectPx = _initialSizePxConverter.toPx(newRelRect);
            Assert.assert(0.0 <= newRectPx.w);
            Assert.assert(0.0 <= newRectPx.h);

            content.rect = newRelRect;
            content.sizePx.Width = newRectPx.w;
            content.sizePx.Height = newRectPx.h;

            this.activeNode.updateStimulusStateFor(content);

            var element = this.getContentElement(content);
            Canvas.SetLeft(element, newRectPx.x * content.scale.X);
            Canvas.SetTop(element, newRectPx.y * content.scale.Y);
            element.SetWidth(newRectPx.w, content.scale.X);
            element.SetHeight(newRectPx.h, content.scale.Y);

            notifyDesignUpdate(new UpdatedEventArgs()
            {
                tag = DesignUpdate.ElementChanged,
                element = element,
                content = content
            });
        }

        /// <summary>
        /// Builds the resized rectangle in canvas pixels from the gesture-start position and size:
        /// edges under the grabbed handle follow the pointer, the opposite ones stay put. E.g.
        /// lefttop with delta (10, -5) on 100×50 at (20, 30) gives 90×55 at (30, 25), so the
        /// bottom-right corner stays at (120, 80).
        /// </summary>
        private Rect2d computeResizedRectPx(Vector delta)
        {
            Point2d topLeft = (Point2d)_initialElementPosition;
            Vector2d size = (Vector2d)_initialElementSize;

            switch (_task)
            {
                case ModifiableElement.ModificationTask.lefttop:
                    topLeft.x += delta.X; topLeft.y += delta.Y;
                    size.x -= delta.X; size.y -= delta.Y;
                    break;
                case ModifiableElement.ModificationTask.top:
                    topLeft.x += 0; topLeft.y += delta.Y;
                    size.x += 0; size.y -= delta.Y;
                    break;
                case ModifiableElement.ModificationTask.righttop:
                    topLeft.x += 0; topLeft.y += delta.Y;
                    size.x += delta.X; size.y -= delta.Y;
                    break;
                case ModifiableElement.ModificationTask.right:
                    topLeft.x += 0; topLeft.y += 0;
                    size.x += delta.X; size.y += 0;
                    break;
                case ModifiableElement.ModificationTask.rightbottom:
                    topLeft.x += 0; topLeft.y += 0;
                    size.x += delta.X; size.y += delta.Y;
                    break;
                case ModifiableElement.ModificationTask.bottom:
                    topLeft.x += 0; topLeft.y += 0;
                    size.x += 0; size.y += delta.Y;
                    break;
                case ModifiableElement.ModificationTask.leftbottom:
                    topLeft.x += delta.X; topLeft.y += 0;
                    size.x -= delta.X; size.y += delta.Y;
                    break;
                case ModifiableElement.ModificationTask.left:
                    topLeft.x += delta.X; topLeft.y += 0;
                    size.x -= delta.X; size.y += 0;
                    break;
                // Only the eight handle tasks reach here, because _isResizing is set only for
                // them.
                default:
                    Assert.fail();
                    throw new InvalidOperationException();
            }

            return new Rect2d(topLeft, size);
        }

        /// <summary>
        /// Works per axis on the requested rect, comparing it with the content's current rect
        /// ogRectS; the first matching case wins. The minimum extent is 0.2 in normalised units.
        /// </summary>
        private static Rect2d clipToBoundaries(Rect2d rectS, ModifiableElement element)
        {
            Rect bb = Boundary.selectFor(element);
            var ogRectS = element.stimulusContent.rect;

            // X
            if (rectS.x < bb.Left)
            {
                // Past the start edge: the rect is pinned to the boundary and grown so its far
                // edge stays where it was, e.g. vertically og y = 0.5, h = 0.4 and a request with
                // y = -1.5 give y = -1.2 and h = 2.1, far edge still at 0.9.
                rectS.x = bb.Left;
                rectS.w = ogRectS.w + Math.Abs(ogRectS.x - bb.Left);
            }
            else if (ogRectS.x < rectS.x && rectS.w < 0.2)
            {
                // Start edge dragged inward below the minimum: with an original extent of at least
                // 0.2 the far edge is kept and the extent fixed at 0.2, e.g. og y = 0.5, h = 0.4
                // and request y = 0.75, h = 0.15 give y = 0.7, h = 0.2, far edge at 0.9.
                rectS.x = ogRectS.x + Math.Abs(ogRectS.w - 0.2);
                rectS.w = 0.2;
            }
            else if (bb.Right < rectS.x + rectS.w) rectS.w =  bb.Right - ogRectS.x;
            else if (rectS.w < 0.2) rectS.w = 0.2;

            // Y
            if (rectS.y < bb.Top)
            {
                // Y follows the same rules; a far edge beyond the boundary gets the extent from
                // ogRect's start to the boundary, e.g. og y = 0.5 gives h = 1.2 - 0.5 = 0.7 for a
                // normal element.
                rectS.y = bb.Top;
                rectS.h = ogRectS.h + Math.Abs(ogRectS.y - bb.Top);
            }
            else if (ogRectS.y < rectS.y && rectS.h < 0.2)
            {
                rectS.y = ogRectS.y + Math.Abs(ogRectS.h - 0.2);
                rectS.h = 0.2;
            }
            else if (bb.Bottom < rectS.y + rectS.h) rectS.h = bb.Bottom - ogRectS.y;
            else if (rectS.h < 0.2) rectS.h = 0.2;

            // Final floor at zero so the non-negative size asserts in setSizeRect hold.
            rectS.w = Math.Max(0d, rectS.w);
            rectS.h = Math.Max(0d, rectS.h);
            return rectS;
        }

        // ElementMouseDown and ElementMouseUp are connected to each child element not the parent.
        // Save the position for all elements, not only Images: It just makes things easier.
        protected virtual void onElementMouseButtonDown(Object sender, ModifiableElement.CustomButtonEventArgs e)
        {
            if (!ApplicationEngine.instance.isLicensed()) return;

            Assert.assert(sender is ModifiableElement);
            var element = (ModifiableElement)sender;
            if (activeNode.readOnly && !(element.child is AoiElement) && !(element.child is KPIElement))
            {
                return;
            }
            this.setActiveContentElement(sender as ModifiableElement);

            _task = e.task;
            switch (_task)
            {
                case ModifiableElement.ModificationTask.lefttop:
                case ModifiableElement.ModificationTask.top:
                case ModifiableElement.ModificationTask.righttop:
                case ModifiableElement.ModificationTask.right:
                case ModifiableElement.ModificationTask.rightbottom:
                case ModifiableElement.ModificationTask.bottom:
                case ModifiableElement.ModificationTask.leftbottom:
                case ModifiableElement.ModificationTask.left:
                    Assert.assert(_isResizing == false);
                    if (!activeElement.resizable) { _task = ModifiableElement.ModificationTask.none; return; }
                    _isResizing = true;
                    // Start values for computeResizedRectPx and the drag; every later move is
                    // measured against these.
                    _initialElementPosition = activeElement.getPositionOnCanvas();
                    _initialElementSize.Width = activeElement.Width;
                    _initialElementSize.Height = activeElement.Height;
                    _initialClickPosition = e.args.GetPosition(_stimulusCanvas);
                    activeElement.CaptureMouse();
                    // Opens the history sequence that mouse up closes; all entries inserted by
                    // moves in between fall inside it.
                    _history.startSequence();
                    break;
                case ModifiableElement.ModificationTask.position:
                    Assert.assert(_isDragging == false);
                    if (!activeElement.draggable) return;
                    _isDragging = true;
                    _initialElementPosition = activeElement.getPositionOnCanvas();
                    _initialClickPosition = e.args.GetPosition(_stimulusCanvas);
                    activeElement.CaptureMouse();
                    _history.startSequence();
                    break;
            }
        }

        /// <summary>
        /// Ends the gesture begun on mouse down: releases capture, closes the history sequence and
        /// raises a final ElementChanged, then resets _task to none.
        /// </summary>
        protected virtual void onElementMouseButtonUp(Object sender, ModifiableElement.CustomButtonEventArgs e)
        {
            if (!ApplicationEngine.instance.isLicensed()) return;

            Assert.assert(sender is ModifiableElement);
            var element = (ModifiableElement)sender;
            if (activeNode.readOnly && !(element.child is AoiElement) && !(element.child is KPIElement))
            {
                Assert.assert(!(_isDragging || _isResizing));
                return;
            }

            switch (_task)
            {
                case ModifiableElement.ModificationTask.lefttop:
                case ModifiableElement.ModificationTask.top:
                case ModifiableElement.ModificationTask.righttop:
                case ModifiableElement.ModificationTask.right:
                case ModifiableElement.ModificationTask.rightbottom:
                case ModifiableElement.ModificationTask.bottom:
                case ModifiableElement.ModificationTask.leftbottom:
                case ModifiableElement.ModificationTask.left:
                    _isResizing = false;
                    _history.closeSequence();
                    element.ReleaseMouseCapture();

                    // notify modification
                    Assert.assert(this._contentToElementMap.ContainsKey(element.stimulusContent));
                    Assert.assert(object.ReferenceEquals(element, this._contentToElementMap[element.stimulusContent]));
                    notifyDesignUpdate(new UpdatedEventArgs()
                    {
                        tag = DesignUpdate.ElementChanged,
                        element = element,
                        content = element.stimulusContent
                    });
                    break;
                case ModifiableElement.ModificationTask.position:
                    if (!element.draggable) return;
                    _isDragging = false;
                    _history.closeSequence();
                    element.ReleaseMouseCapture();

                    // A drag reports only when the pointer ended away from the press point, so a
                    // plain click on an element sends no change.
                    if(_initialClickPosition != e.args.GetPosition(_stimulusCanvas))
                    {
                        // notify modification
                        Assert.assert(this._contentToElementMap.ContainsKey(element.stimulusContent));
                        Assert.assert(object.ReferenceEquals(element, this._contentToElementMap[element.stimulusContent]));
                        notifyDesignUpdate(new UpdatedEventArgs()
                        {
                            tag = DesignUpdate.ElementChanged,
                            element = element,
                            content = element.stimulusContent
                        });
                    }
                    break;
            }
            _task = ModifiableElement.ModificationTask.none;
        }

        /// <summary>
        /// Turns the pointer offset since mouse down into a new normalised position or rect through
        /// the current canvas converter, then calls move or resizeElement so clamping, snapping and
        /// history apply to every step.
        /// </summary>
        protected virtual void onElementMove(Object sender, ModifiableElement.CustomMoveEventArgs e)
        {
            if (!ApplicationEngine.instance.isLicensed()) return;
            if (!_isDragging && !_isResizing) return;

            Assert.assert(sender is ModifiableElement);
            var element = (ModifiableElement)sender;
            Assert.assert(element.child is AoiElement || element.child is KPIElement || !activeNode.readOnly);

            Vector delta = e.args.GetPosition(_stimulusCanvas) - _initialClickPosition;
            // Returns when the X and Y offsets are both zero, e.g. with the pointer back on the
            // press point.
            if (delta.X == 0.0 && delta.Y == 0.0) return;

            if (_isDragging)
            {
                // Start position plus offset is the new top-left in canvas pixels; toS turns it
                // into normalised space.
                Point2d newPositionPx = (Point2d)(_initialElementPosition + delta);
                Point2d newPositionS = _currentSizePxConverter.toS(newPositionPx);
                move(element, newPositionS);
            }
            else if (_isResizing)
            {
                Rect2d newRectPx = computeResizedRectPx(delta);
                Rect2d newRectS = _currentSizePxConverter.toS(newRectPx);
                resizeElement(element, newRectS);
            }
        }

        /// <summary>
        /// Undo uses a document built from the content before the update is applied; redo uses
        /// updateDocument.clone().
        /// </summary>
        private void onTextElementChanged(Object sender, FlowDocument updateDocument)
        {
            Assert.assert(sender is BaseContentElement);
            var updatedElement = (AbstractDocumentElement)sender;

            Assert.assert(updatedElement.parent != null);
            Assert.assert(updatedElement.parent.stimulusContent is StimulusContentDocument);
            var documentContent = (StimulusContentDocument)updatedElement.parent.stimulusContent;

            FlowDocument undoDocument = documentContent.makeFlowDocument();
            FlowDocument redoDocument = updateDocument.clone();

            setUpdateDocument(documentContent, updateDocument);
            _history.insert(new StimulusDesignHistoryEntry(
                () => setUpdateDocument(documentContent, undoDocument),
                () => setUpdateDocument(documentContent, redoDocument)));
        }

        /// <summary>
        /// Applies a document to content, node and element alike; used for the live edit and for
        /// both history directions.
        /// </summary>
        private void setUpdateDocument(StimulusContentDocument content, FlowDocument updateDocument)
        {
            content.update(updateDocument);
            this.activeNode.updateStimulusStateFor(content);

            var updatedElement = getContentElement(content);
            ((AbstractDocumentElement)updatedElement.child).setText(updateDocument);

            notifyDesignUpdate(new UpdatedEventArgs()
            {
                tag = DesignUpdate.ElementChanged,
                element = updatedElement,
                content = content
            });
        }

        /// <summary>
        /// Both answer lists are copied into new lists before the update, so the history entry does
        /// not share the list held by the content or by the event.
        /// </summary>
        private void onAnswerElementChanged(Object sender, QuestionElement.AnswersChangedEventArgs args)
        {
            Assert.assert(sender is QuestionElement);
            var updatedElement = ((QuestionElement)sender).parent;

            Assert.assert(updatedElement.stimulusContent is StimulusContentQuestion);
            var content = (StimulusContentQuestion)updatedElement.stimulusContent;

            var undoAnswers = new List<(string, string)>(content.answers);
            var redoAnswers = new List<(string, string)>(args.answers);

            setAnswers(content, args.answers);
            _history.insert(new StimulusDesignHistoryEntry(
                () => setAnswers(content, undoAnswers),
                () => setAnswers(content, redoAnswers)));
        }

        /// <summary>
        /// Same order as setUpdateDocument: content, node, element, then ElementChanged.
        /// </summary>
        private void setAnswers(StimulusContentQuestion questionContent, List<(string, string)> answers)
        {
            questionContent.update(answers);
            this.activeNode.updateStimulusStateFor(questionContent);

            var updatedElement = getContentElement(questionContent);
            ((QuestionElement)updatedElement.child).updateAnswers(answers);

            notifyDesignUpdate(new UpdatedEventArgs()
            {
                tag = DesignUpdate.ElementChanged,
                element = updatedElement,
                content = questionContent
            });
        }

        /// <summary>
        /// Only forwarded; marker positions are neither stored in the content nor recorded in
        /// history.
        /// </summary>
        private void onMarkerPositionChanged(Object sender, ImageElement.MarkerPositionChangedEventArgs args)
        {
            Assert.assert(sender is ImageElement);

            // notify marker position change
            ImageMarketPositionEvent?.Invoke(this, new ImageMarkerPositionArgs()
            {
                node = activeNode,
                relPosition = args.relPosition,
                index = args.markerIndex,
                tag = args.tag,
            });
        }

        /// <summary>
        /// Forwarded to listeners without touching the content or history.
        /// </summary>
        private void onButtonSelectionChanged(Object sender, QuestionElement.AnswerSelectedEventArgs e)
        {
            Assert.assert(sender is QuestionElement);

            // notify stimulus question event
            QuestionAnsweredEvent?.Invoke(this, new QuestionAnsweredArgs()
            {
                emittingNode = activeNode,
                questionID = e.questionID,
                questionName = e.questionName,
                answer = e.selection
            });
        }

        /// <summary>
        /// Letterboxes the stimulus canvas: a control wider than TARGET_ASPECT_RATIO gets a canvas
        /// of full height and width height × ratio, a narrower one full width and height width /
        /// ratio, centred by half the leftover space. A zero dimension leaves everything unchanged.
        /// </summary>
        private void onControlSizeChangedUpdateCanvas(object sender, SizeChangedEventArgs e)
        {
            var size = e.NewSize;
            var aspectRatio = size.Width / size.Height;
            if (size.Width == 0 || size.Height == 0) return;
            
            if (Boundary.TARGET_ASPECT_RATIO < aspectRatio)
            {
                _stimulusCanvas.Width = size.Height * Boundary.TARGET_ASPECT_RATIO;
                _stimulusCanvas.Height = size.Height;
            }
            else
            {
                _stimulusCanvas.Width = size.Width;
                _stimulusCanvas.Height = size.Width / Boundary.TARGET_ASPECT_RATIO;
            }

            Canvas.SetLeft(_stimulusCanvas, (this.ActualWidth - _stimulusCanvas.Width) / 2);
            Canvas.SetTop(_stimulusCanvas, (this.ActualHeight - _stimulusCanvas.Height) / 2);

            // Rebuilt from the new size so pointer pixels map into normalised space at the
            // canvas's current scale.
            _currentSizePxConverter = new PxConverter(new Rect2d(0, 0, _stimulusCanvas.Width, _stimulusCanvas.Height));
        }

        /// <summary>
        /// Places the 4:3 guides and rescales every element. Each content's scale becomes canvas
        /// size over default stimulus size per axis, and the element is laid out at its
        /// reference-pixel rect times that scale.
        /// </summary>
        private void onCanvasSizeChangedUpdateElements(Object sender, SizeChangedEventArgs e)
        {
            var size = e.NewSize;
            Assert.assert(0.0 < size.Width);
            Assert.assert(0.0 < size.Height);
            Assert.assert(this._stimulusCanvas.Width == size.Width);
            Assert.assert(this._stimulusCanvas.Height == size.Height);

            const double ASPECT_RATIO = 4.0 / 3.0;
            // Width of a 4:3 area as tall as the canvas; e.g. a 1600×900 canvas gives 1200, so the
            // guides sit at x = 200 and x = 1400.
            var canvasWidth = size.Height * ASPECT_RATIO;

            _line3_4L.Y1 = 0;
            _line3_4L.Y2 = size.Height;
            _line3_4L.X1 = _line3_4L.X2 = size.Width / 2 - canvasWidth / 2;

            _line3_4R.Y1 = 0;
            _line3_4R.Y2 = size.Height;
            _line3_4R.X1 = _line3_4R.X2 = size.Width / 2 + canvasWidth / 2;

            // The guides update even without a node; elements only with one.
            if (activeNode == null) return;
            foreach (var (content, element) in _contentToElementMap)
            {                
                var rectPx = _initialSizePxConverter.toPx(content.rect);
                // Elements with zero width or height keep their previous scale and placement.
                if (0.0 < rectPx.w && 0.0 < rectPx.h)
                {
                    double scaleX = size.Width / Default.StimulusWidth;
                    double scaleY = size.Height / Default.StimulusHeight;
                    content.scale.X = scaleX;
                    content.scale.Y = scaleY;

                    element.SetScale(rectPx.w, rectPx.h, scaleX, scaleY);
                    Canvas.SetLeft(element, rectPx.x * scaleX);
                    Canvas.SetTop(element, rectPx.y * scaleY);
                }
            }
        }
    }
}
