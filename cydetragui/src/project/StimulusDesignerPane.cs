/*
 * A WPF editing pane for a single stimulus node, built on BaseStimulusContentPane's canvas,
 * element factory, history and coordinate converter. setExperimentSetup must run before any add
 * method or drop, because those assert on it and create project resources through it.
 * setStimulusNode sets the factory's edit flags from the node's read-only state and then rebuilds
 * the canvas. New content comes from three places: the public add methods, clicks made while an
 * add mode is armed, and files dropped on the canvas. Every route goes through addStimulusContent.
 * Background colour changes are recorded as undoable history entries.
 */
using cydetra.gui.design;
using cydetra.gui.stimulus;
using cydetra.gui.util;
using cydetra.gui.windows;
using core.engine;
using core.project;
using core.util;
using core.vecmath;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace cydetra.gui.project
{
    /// <summary>
    /// Read-only nodes can still be opened and inspected here, but every mutating entry point
    /// returns early for them.
    /// </summary>
    public class StimulusDesignerPane : BaseStimulusContentPane
    {
        public enum AddMode
        {
            NONE,
            AOI,
            TEXT,
            QUESTION,
            RECTANGLE,
            ELLIPSE
        }

        /// <summary>
        /// Armed by setAddMode and read on the next preview mouse-down on the canvas.
        /// </summary>
        private AddMode _addMode = AddMode.NONE;
        private ExperimentSetup _experiment;

        /// <summary>
        /// The factory builds elements that are neither interactive nor time-varying. The drop
        /// handler is attached directly to the canvas, so files dropped anywhere on it reach
        /// onStimulusCanvasDrop.
        /// </summary>
        public StimulusDesignerPane() : base(draggableCanvas: true, resizableCanvas: true, new DesignContentElementFactory() { elementsAreInteractive = false, elementsMayChangeOverTime = false })
        {
            _stimulusCanvas.Drop += new DragEventHandler(onStimulusCanvasDrop);
        }

        public void setExperimentSetup(ExperimentSetup experiment)
        {
            Assert.assert(experiment != null);
            _experiment = experiment;
        }

        public void setStimulusNode(NodeStimulus node)
        {
            // The factory flags are set before initNodeContent so the rebuilt elements pick up the
            // node's read-only state. Helper lines and the lock label are added after the content.
            updateActiveNode(node);
            if (node != null)
            {
                _elementFactory.elementsAreDraggable = !(node.readOnly);
                _elementFactory.elementsAreResizable = !(node.readOnly);
                _elementFactory.contentIsEditable = !node.readOnly;
                // Turning AllowDrop off for read-only nodes stops file drops. onStimulusCanvasDrop
                // also rechecks readOnly.
                AllowDrop = !node.readOnly;
                initNodeContent();
                addHelperLines_4_3();
                addLock();
            }
            else
            {
                clearCanvas();
            }
        }

        /// <summary>
        /// The lock label is always added, but it is only visible when the node is read-only. It is
        /// pinned at 20 px from the canvas's top-left corner.
        /// </summary>
        private void addLock()
        {
            Label lockControlLabel = new Label() { Style = Application.Current.FindResource("LockControlAssetLabelStyle") as Style, Visibility = activeNode.readOnly ? Visibility.Visible : Visibility.Hidden };
            _stimulusCanvas.Children.Add(lockControlLabel);
            Canvas.SetLeft(lockControlLabel, 20);
            Canvas.SetTop(lockControlLabel, 20);
            Canvas.SetZIndex(lockControlLabel, 0);
        }

        public void setAddMode(AddMode addMode)
        {
            _addMode = addMode;
        }

        public void addImage(string imagePath, Point2d center)
        {
            Assert.assert(_experiment != null);
            if (activeNode.readOnly)
            {
                return;
            }
            // If no resolution can be read from the file, the image is silently skipped and no
            // project resource is created.
            if (!FileInfoUtil.GetResolution(imagePath, out double widthPx, out double heightPx))
            {
                return;
            }
            Rect2d rect = computeRelativeContentRect(center, widthPx, heightPx);
            Resource resource = _experiment.project.resources.createProjectResource(imagePath);
            int zTop = 0;
            addStimulusContent(new StimulusContentImage(rect, resource, zTop));
        }

        /// <summary>
        /// Fits an image into a box centred on center. Height starts at 2.2 and width follows the
        /// aspect ratio. If that width exceeds the cap, width is clamped and height is recomputed.
        /// Example: 1920x1080 gives width 3.91, which is over the cap, so width becomes 2.933 and
        /// height 1.65. An 800x600 image stays at 2.933 by 2.2.
        /// </summary>
        private Rect2d computeRelativeContentRect(Point2d center, double widthPx, double heightPx)
        {
            double height = 2.2;
            double width = height * widthPx / heightPx;
            double maxWith = 2.9333333333333336;
            if (width > maxWith)
            {
                width = maxWith;
                height = width * heightPx / widthPx;
            }
            double xr = center.x - width / 2d;
            return new Rect2d(xr, center.y - height / 2, width, height);
        }

        public void addVideo(string videoPath)
        {
            Assert.assert(_experiment != null);
            if (activeNode.readOnly)
            {
                return;
            }
            // Videos always get this fixed rectangle, regardless of the drop point or the video's
            // own resolution.
            Rect2d rect = new Rect2d(-1.602, -0.9, 3.204, 1.8);
            Resource resource = _experiment.project.resources.createProjectResource(videoPath);
            addStimulusContent(new StimulusContentVideo(rect, resource));
        }

        public void addText(string path, Rect2d rect)
        {
            Assert.assert(_experiment != null);
            if (activeNode.readOnly)
            {
                return;
            }
            // The file is read whole as RTF bytes. If the path is missing or unreadable, the
            // exception propagates to the caller.
            byte[] rtfData = File.ReadAllBytes(path);
            StimulusContentText content = new StimulusContentText(rect, rtfData);
            addStimulusContent(content);
        }

        public void addScreenRecording()
        {
            Assert.assert(_experiment != null);
            if (activeNode.readOnly)
            {
                return;
            }
            Rect2d rect = new Rect2d(-1.78, -1, 3.56, 2);
            addStimulusContent(new StimulusContentScreenRecording(rect));
        }

        public void onBackgroundColorChanged(object sender, Color newColor)
        {
            Assert.assert(_experiment != null);
            if (activeNode.readOnly)
            {
                return;
            }
            // Returning on an unchanged colour keeps no-op entries out of the undo history.
            if (activeNode.backgroundColor == newColor)
            {
                return;
            }
            Color previousColor = activeNode.backgroundColor;
            setBackgroundColor(newColor);
            // The history entry captures both colours in closures. Undo reapplies previousColor
            // and redo reapplies newColor, each through setBackgroundColor so the canvas and
            // listeners stay in sync.
            _history.insert(new StimulusDesignHistoryEntry(() => setBackgroundColor(previousColor), () => setBackgroundColor(newColor)));
        }

        private void setBackgroundColor(Color newColor)
        {
            activeNode.backgroundColor = newColor;
            _stimulusCanvas.Background = new SolidColorBrush(activeNode.backgroundColor);
            // The brush is frozen right after creation. WPF treats frozen brushes as immutable,
            // which lets them be used without change tracking.
            _stimulusCanvas.Background.Freeze();
            notifyDesignUpdate(new UpdatedEventArgs() { tag = DesignUpdate.NodeChanged });
        }

        override protected void onPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // With no node loaded, any armed mode is dropped so a later click cannot add content.
            if (activeNode == null)
            {
                _addMode = AddMode.NONE;
                return;
            }

            // Converts the click from canvas pixels into stimulus coordinates. Each new element's
            // rectangle starts at this point, so the click becomes the element's corner.
            Point2d mousePos = _currentSizePxConverter.toS((Point2d)e.GetPosition(_stimulusCanvas));

            switch (_addMode)
            {
                case AddMode.TEXT:
                    StimulusContentText contentText = StimulusContentText.createInitial(new Rect2d(mousePos.x, mousePos.y, 0.5, 0.5));
                    addStimulusContent(contentText);
                    // Resetting to NONE makes each arming add exactly one element. Marking the
                    // event handled stops the same press from also reaching elements underneath.
                    _addMode = AddMode.NONE;
                    e.Handled = true;
                    return;
                case AddMode.QUESTION:
                    StimulusContentQuestion contentQuestion = StimulusContentQuestion.createInitial(new Rect2d(mousePos.x, mousePos.y, 1, 1), activeNode.getNextQuestionID());
                    addStimulusContent(contentQuestion);
                    _addMode = AddMode.NONE;
                    e.Handled = true;
                    return;
                case AddMode.AOI:
                    StimulusContentAoi contentAoi = new StimulusContentAoi(new Rect2d(mousePos.x, mousePos.y, 0.5, 0.5), activeNode.getNextAOIID());
                    addStimulusContent(contentAoi);
                    _addMode = AddMode.NONE;
                    e.Handled = true;
                    return;
                default:
                    // The selection is cleared only when the press lands on the bare canvas, not
                    // on a child element.
                    if (Mouse.DirectlyOver == _stimulusCanvas)
                    {
                        setActiveContentElement(null);
                        e.Handled = true;
                    }
                    return;
            }
        }

        override protected void onElementMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Assert.assert(activeNode != null);
            setActiveContentElement(sender as ModifiableElement);
            Assert.assert(activeElement != null);
            // On read-only nodes, only AOI elements can still be put into edit mode by a
            // double-click.
            if (!activeNode.readOnly || activeElement.stimulusContent is StimulusContentAoi)
            {
                activeElement.child.enable();
            }
        }

        private void onStimulusCanvasDrop(object sender, DragEventArgs e)
        {
            // Without a license, drops are ignored silently.
            if (!ApplicationEngine.instance.isLicensed())
            {
                return;
            }
            Assert.assert(_experiment != null);
            if (activeNode.readOnly)
            {
                return;
            }
            try
            {
                if (e.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    Point point = e.GetPosition(_stimulusCanvas);
                    Point2d pCenter = _currentSizePxConverter.toS((Point2d)point);
                    // The dropped paths are split by type and handled in a fixed order: images
                    // first, then RTF, then MP4. Every item of one drop is centred or anchored at
                    // the same drop point, so several images end up stacked there.
                    List<string> itemPaths = new List<string>((string[])e.Data.GetData(DataFormats.FileDrop));
                    List<string> imageExtensionPaths = itemPaths.FindAll(FileInfoUtil.isImage);
                    foreach (string imagePath in imageExtensionPaths)
                    {
                        addImage(imagePath, pCenter);
                    }
                    List<string> rtfExtensionPaths = itemPaths.FindAll(x => Path.GetExtension(x).ToLower() == ".rtf");
                    foreach (string rtfPath in rtfExtensionPaths)
                    {
                        addText(rtfPath, new Rect2d(pCenter.x, pCenter.y, 1.0, 1.0));
                    }
                    List<string> mp4ExtensionPaths = itemPaths.FindAll(x => Path.GetExtension(x).ToLower() == ".mp4");
                    foreach (string mp4Path in mp4ExtensionPaths)
                    {
                        // An MP4 is added only when a resolution can be read from it. That
                        // resolution is not used for sizing.
                        if (FileInfoUtil.GetResolution(mp4Path, out _, out _))
                        {
                            addVideo(mp4Path);
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                // Any failure stops processing the remaining dropped files. An
                // OutOfMemoryException gets a message pointing at the image format, and all other
                // exceptions get a generic message, each shown in a modal window owned by this
                // pane's window.
                if (ex is OutOfMemoryException)
                {
                    new MessageWindow()
                    {
                        Owner = Window.GetWindow(this),
                        WindowTitle = "Error",
                        Message = "Image could not be loaded. Please check the image format."
                    }.ShowDialog();
                }
                else
                {
                    new MessageWindow()
                    {
                        Owner = Window.GetWindow(this),
                        WindowTitle = "Error",
                        Message = "Image could not be loaded."
                    }.ShowDialog();
                }
            }
        }
    }
}
