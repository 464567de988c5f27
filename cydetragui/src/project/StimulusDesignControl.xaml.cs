/*
 * Drives the stimulus design screen: it holds the current project, experiment setup and selected
 * versioned stimulus node, feeds the chosen version into the designer pane, and mirrors the pane's
 * selection and change events into the property panel, version box and node settings. Edits made
 * here (version switch, question orientation, image marker count, rename) go through a set method
 * and are recorded in a History shared with the pane, as undo/redo closures that call that same
 * method. Setting an experiment or an active node resets the control and clears that history. The
 * experiment is saved when it is replaced, when the control unloads, when the application exits,
 * or by the save command. Routed commands arrive through the overridden base-class handlers and
 * mostly act on the pane's active element.
 */
using core.project;
using core.util;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using cydetra.gui.controls;
using cydetra.gui.design;
using cydetra.gui.stimulus;
using cydetra.gui.util;
using core.engine;
using core.diagnostics;
using System.Linq;
using core.vecmath;
using cydetra.gui.windows;
using core.input;
using Microsoft.Win32;
using cydetra.localization;

namespace cydetra.gui.project
{
    public partial class StimulusDesignControl : ILCommandHandlerUserControl
    {
        /// <summary>
        /// Raised when the Experiment Design button is clicked, passing the button's original
        /// sender and routed args straight through.
        /// </summary>
        public event EventHandler SwitchToExperimentDesignEvent;

        private Project _project = null;
        private ExperimentSetup _experiment = null;
        private VersionedNodeStimulus _activeVersionedNode = null;
        /// <summary>
        /// Indexes _activeVersionedNode.versionedNodes and also matches the version box's
        /// SelectedIndex, because the box lists one entry per version in list order.
        /// </summary>
        private int _activeVersionIndex = 0;
        /// <summary>
        /// The version being edited, or null while no versioned node is active; it indexes the list
        /// directly, so _activeVersionIndex must stay within the list.
        /// </summary>
        private NodeStimulus _activeNode
        {
            get { return _activeVersionedNode?.versionedNodes[_activeVersionIndex]; }
        }

        /// <summary>
        /// True only when an element is selected and its child is in the enabled state that onEnter
        /// toggles; onCanExecute blocks undo and redo while it holds.
        /// </summary>
        private bool _isActiveElementEnabled
        {
            get { return stimulusDesignerPane.activeElement?.child.isEnabled ?? false; }
        }

        /// <summary>
        /// Single instances reused for every question or image selection; onElementSelected adds
        /// them to the property panel only while such an element is selected.
        /// </summary>
        private OrientationPropertyControl _orientationProperty;
        private ImageMarkerPropertyControl _imageMarkerCountProperty;
        
        /// <summary>
        /// Holds a reference to the copied element, not a duplicate; the content is duplicated only
        /// at paste time.
        /// </summary>
        private ModifiableElement _copyElement = null;

        /// <summary>
        /// Passed to the designer pane, so the pane's edits and this control's own entries form one
        /// undo/redo stack.
        /// </summary>
        private History _history;
        /// <summary>
        /// Tracks whether a position text box has focus; focus notifications must alternate between
        /// true and false.
        /// </summary>
        private bool _textBoxFocused = false;

        /// <summary>
        /// Wires pane, property, add-button and settings events once; the orientation and
        /// marker-count controls are built in code because they are added to and removed from the
        /// property panel at run time.
        /// </summary>
        public StimulusDesignControl()
        {
            InitializeComponent();

            _orientationProperty = new OrientationPropertyControl();
            _orientationProperty.OrientationChangedEvent += onOrientationPropertyEvent;
            // Offers marker counts 0 to 3 for image elements.
            _imageMarkerCountProperty = new ImageMarkerPropertyControl(new List<int>() { 0, 1, 2, 3 });
            _imageMarkerCountProperty.ValueChanged += onImageMarkerCountPropertyEvent;

            _history = new History();
            stimulusDesignerPane.setHistory(_history);
            stimulusDesignerPane.ElementSelected += onElementSelected;
            stimulusDesignerPane.DesignUpdated += onDesignUpdated;

            backgroundColorControl.ColorChangedEvent += stimulusDesignerPane.onBackgroundColorChanged;

            newElementsControl.ImageButton.ButtonClicked += onCheckAddImage;
            newElementsControl.VideoButton.ButtonClicked += onCheckAddVideo;
            newElementsControl.ScreenRecordingButton.ButtonClicked += onCheckAddScreenRecording;
            newElementsControl.TextButton.ButtonClicked += onCheckAddText;
            newElementsControl.QuestionButton.ButtonClicked += onCheckAddQuestion;
            newElementsControl.AOIButton.ButtonClicked += onCheckAddAoi;

            nodeSettings.NameChanged += onSettingsNameChanged;

            // Hooks application exit so the current experiment is saved and the control cleared
            // when the application shuts down.
            Application.Current.Exit += onApplicationExit;
        }

        #region ContentDesigner and Navigation
        /// <summary>
        /// Saves the previous experiment and clears the control before switching, so no node or
        /// history from the old setup survives. Passing null only saves and clears, and the pane
        /// receives only a non-null setup.
        /// </summary>
        public void setExperimentSetup(ExperimentSetup experiment)
        {
            if (_experiment != null)
            {
                    _experiment.serialize(false);
                resetControl();
            }
            _experiment = experiment;
            if (_experiment != null)
            {
                stimulusDesignerPane.setExperimentSetup(_experiment);
            }
        }

        public void setActiveNode(Node node)
        {
            // Requires a selected project and a versioned stimulus node. Re-selecting the node
            // that is already active keeps its version index and history and only reloads the UI
            // from it.
            Assert.assert(_project != null);
            Assert.assert(node is VersionedNodeStimulus);

            if (_activeVersionedNode != node)
            {
                resetActiveNode((VersionedNodeStimulus)node);
            }

            loadActiveNode();
            updateVersionBox();
            resetButtons();
        }

        private void resetActiveNode(VersionedNodeStimulus node)
        {
            resetControl();
            
            _activeVersionedNode = node;
            // Opens the newest version: for a node with three versions the index becomes 2. The
            // list must hold at least one version, because _activeNode indexes it directly.
            _activeVersionIndex = _activeVersionedNode.versionedNodes.Count - 1;
        }

        #region BoxControl-Data

        /// <summary>
        /// Pushes the active version into the header label, pane, background color control and node
        /// settings. Read-only versions keep the color control disabled, and the position control
        /// stays hidden until an element is selected.
        /// </summary>
        private void loadActiveNode()
        {
            nodeNameLabel.Content = _activeNode.name;
            stimulusDesignerPane.setStimulusNode(_activeNode);
            backgroundColorControl.IsEnabled = !_activeNode.readOnly;
            backgroundColorControl.color = _activeNode.backgroundColor;

            positionProperty.Visibility = Visibility.Collapsed;

            nodeSettings.update(_activeNode);
        }

        private void updateVersionBox()
        {
            // Detached while the box is refilled and reselected, so these programmatic changes
            // never reach onVersionSelectionChanged and never create history entries.
            versionBox.SelectionChanged -= onVersionSelectionChanged;

            // Labels touched or read-only versions with the number padded by spaces and all others
            // in brackets: an untouched, writable version 3 shows "[03]", and once touched it
            // shows " 03 ".
            Func<NodeStimulus, int, string> versionFormatFunction = (NodeStimulus stimulus, int version) => { return (stimulus.touched || stimulus.readOnly) ? $" {version:D2} " : $"[{version:D2}]"; };

            int count = _activeVersionedNode.versionedNodes.Count;
            // When the entry count already matches, only the last entry is relabelled from the
            // latest version, numbered by its list index. Otherwise the list is rebuilt using each
            // version's own version number.
            if (versionBox.Items.Count == count)
            {
                int index = versionBox.Items.Count - 1;
                NodeStimulus stimulus = _activeVersionedNode.latest;
                versionBox.Items[index] = versionFormatFunction(stimulus, index);
            }
            else
            {
                versionBox.Items.Clear();
                foreach (NodeStimulus versionedNode in _activeVersionedNode.versionedNodes)
                {
                    versionBox.Items.Add(versionFormatFunction(versionedNode, versionedNode.version));
                }
            }

            versionBox.SelectedIndex = _activeVersionIndex;
            versionBox.SelectionChanged += onVersionSelectionChanged;
        }

        #endregion

        #region Loading & Cleaning

        /// <summary>
        /// Clears selection, add mode, active node, header label and pane content and empties the
        /// history, so undo never reaches into another node or experiment.
        /// </summary>
        public void resetControl()
        {
            resetFocus();
            _activeVersionedNode = null;
            _activeVersionIndex = 0;

            nodeNameLabel.Content = string.Empty;

            stimulusDesignerPane.setStimulusNode(null);
            _history.reset();
        }

        #endregion

        #region Buttons and UI
        /// <summary>
        /// Unchecks the add toggles, leaves add mode, deselects the element and takes keyboard
        /// focus back to this control, where the command handlers receive routed keyboard commands.
        /// </summary>
        private void resetFocus()
        {
            resetButtons();

            stimulusDesignerPane.setAddMode(StimulusDesignerPane.AddMode.NONE);
            stimulusDesignerPane.setActiveContentElement(null);
            Focus();
        }

        /// <summary>
        /// Unchecks every add toggle. With an active node, a read-only version disables all add
        /// buttons except AOI, which stays enabled. With no active node the enabled states are left
        /// as they were.
        /// </summary>
        private void resetButtons()
        {
            newElementsControl.ImageButton.IsChecked = false;
            newElementsControl.VideoButton.IsChecked = false;
            newElementsControl.TextButton.IsChecked = false;
            newElementsControl.QuestionButton.IsChecked = false;
            newElementsControl.ScreenRecordingButton.IsChecked = false;
            newElementsControl.AOIButton.IsChecked = false;

            if (_activeNode != null)
            {
                bool readOnly = _activeNode.readOnly;
                newElementsControl.ImageButton.IsEnabled = !readOnly;
                newElementsControl.VideoButton.IsEnabled = !readOnly;
                newElementsControl.TextButton.IsEnabled = !readOnly;
                newElementsControl.QuestionButton.IsEnabled = !readOnly;
                newElementsControl.ScreenRecordingButton.IsEnabled = !readOnly;
                newElementsControl.AOIButton.IsEnabled = true;
            }
        }
        #endregion

        /// <summary>
        /// Takes keyboard focus when the control becomes visible, so routed keyboard commands start
        /// from inside it.
        /// </summary>
        private void onIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible && !IsKeyboardFocusWithin)
            {
                Focus();
            }
        }

        // There is no PreviewGotKeyboardFocus as it can only be done perfectly at the application level
        private void onPreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // While the control is visible and focus is not within it, focus is taken back here
            // and the focus change is stopped at this control.
            if (IsVisible && !IsKeyboardFocusWithin)
            {
                // On top of Focus() a call to e.Handled is required to prevent the recursive call
                Focus();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Stores the project and loads its latest experiment setup through Dispatcher.Invoke, so
        /// the event may be raised off the UI thread. A null project clears the setup.
        /// </summary>
        public void onProjectSelected(object sender, Project project)
        {
            Logging.info(this);
            _project = project;
            Dispatcher.Invoke(() =>
             {
                 setExperimentSetup(_project?.getLatestSetup());
             });
        }

        #region Event Handling

        /// <summary>
        /// Re-applies the active node to the label, pane, settings and add buttons whenever the
        /// control is loaded again.
        /// </summary>
        private void onLoaded(object sender, RoutedEventArgs e)
        {
            Logging.info(this);
            if (_activeNode != null)
            {
                loadActiveNode();
                resetButtons();
            }
        }

        /// <summary>
        /// Saves the experiment every time the control unloads; without an experiment nothing
        /// happens.
        /// </summary>
        public void onUnloaded(object sender, RoutedEventArgs e)
        {
            Logging.info(this);
            _experiment?.serialize(false);
        }

        private void onApplicationExit(object sender, ExitEventArgs e)
        {
            Logging.info(this);
            // Saves and clears through the same path that switching experiments uses.
            setExperimentSetup(null);
        }

        #endregion

        #region Navigation
        /// <summary>
        /// Applies a version index without recording history; the undo and redo closures call it
        /// directly. The box handler is detached so setting SelectedIndex cannot re-enter
        /// onVersionSelectionChanged. An unchanged index is a no-op.
        /// </summary>
        private void setActiveVersion(int newVersionIndex)
        {
            if (_activeVersionIndex != newVersionIndex)
            {
                versionBox.SelectionChanged -= onVersionSelectionChanged;
                
                versionBox.SelectedIndex = newVersionIndex;
                _activeVersionIndex = newVersionIndex;
                loadActiveNode();
                resetButtons();

                versionBox.SelectionChanged += onVersionSelectionChanged;
            }
        }

        private void onVersionSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (versionBox.SelectedIndex != _activeVersionIndex)
            {
                // Both indices are copied into locals so the closures keep this change's values:
                // going from index 1 to 2 gives an undo of setActiveVersion(1) and a redo of
                // setActiveVersion(2).
                int currentVersion = _activeVersionIndex;
                int nextVersion = versionBox.SelectedIndex;
                _history.insert(new StimulusDesignHistoryEntry(
                    undo: () => setActiveVersion(currentVersion),
                    redo: () => setActiveVersion(nextVersion)
                ));
                setActiveVersion(nextVersion);
            }
        }
        #endregion

        #region Status Changes 

        /// <summary>
        /// Refreshes version labels and add buttons, because the touched state changes the labels
        /// and the read-only state changes which add buttons are enabled.
        /// </summary>
        private void onExperimentStatusChange(object sender, EventArgs empty)
        {
            updateVersionBox();
            resetButtons();
        }

        #endregion

        #endregion

        #region Event-Handling

        private void onExperimentDesignClicked(object sender, RoutedEventArgs e)
        {
            SwitchToExperimentDesignEvent?.Invoke(sender, e);
        }

        /// <summary>
        /// Rebuilds the property panel for a new selection. No selection hides the position control
        /// and resets focus. Otherwise the position control shows the element's rect and
        /// drag/resize flags, and type-specific controls are appended.
        /// </summary>
        private void onElementSelected(object sender, BaseStimulusContentPane.ElementSelectedArgs e)
        {
            propertyPanel.Children.RemoveRange(2, propertyPanel.Children.Count - 2);

            if(e.element == null)
            {
                positionProperty.Visibility = Visibility.Collapsed;
                resetFocus();
            }
            else
            {
                StimulusContent content = e.element.stimulusContent;
                positionProperty.update(content.rect, isDraggable: e.element.draggable, isResizable: e.element.resizable);

                // type-dependent properties
                switch (e.element.child)
                {
                    // Text elements get a fresh text property control bound to their rich text
                    // box.
                    case RichTextElement t:
                        // text
                        propertyPanel.Children.Add(new TextPropertyControl(t.richTextBox));
                        break;
                    // Questions get the shared orientation control, preset to the element's
                    // current orientation, followed by a text control for their text box. The
                    // assert checks that the previous rebuild removed the shared control, since a
                    // WPF element can have only one parent.
                    case QuestionElement q:
                        // groupbox
                        Assert.assert(!propertyPanel.Children.Contains(_orientationProperty));
                        _orientationProperty.selectedOrientation = q.AnswerOrientation;
                        propertyPanel.Children.Add(_orientationProperty);

                        // textbox
                        propertyPanel.Children.Add(new TextPropertyControl(q.richTextBox));

                        break;
                    case ImageElement i:
                        // Checks that the previous rebuild removed the shared marker control,
                        // because adding an element that already has a parent throws in WPF; the
                        // control is then preset to the image's count.
                        Assert.assert(!propertyPanel.Children.Contains(_imageMarkerCountProperty));
                        _imageMarkerCountProperty.selectedValue = i.MarkerCount;
                        propertyPanel.Children.Add(_imageMarkerCountProperty);
                        break;
                    // Other element types get only the position control.
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Applies an orientation to the question's content model and to its visual element, then
        /// syncs the shared control and marks the experiment touched. The element is re-selected
        /// first, so undo or redo shows what changed. The content must be a question whose pane
        /// element wraps a QuestionElement.
        /// </summary>
        private void setOrientation(StimulusContent content, Orientation newOrientation)
        {
            Assert.assert(content is StimulusContentQuestion);
            StimulusContentQuestion questionContent = (StimulusContentQuestion)content;

            ModifiableElement element = stimulusDesignerPane.getContentElement(content);
            stimulusDesignerPane.setActiveContentElement(element);

            Assert.assert(element.child is QuestionElement);
            QuestionElement question = (QuestionElement)element.child;

            questionContent.orientation = newOrientation;
            question.AnswerOrientation = newOrientation;
            _orientationProperty.selectedOrientation = newOrientation;
            _experiment.touch();
        }

        /// <summary>
        /// Handles a pick in the orientation control. The old orientation is read before applying,
        /// then one history entry replays setOrientation with the old or the new value. A selected
        /// question element is required.
        /// </summary>
        private void onOrientationPropertyEvent(object sender, Orientation newOrientation)
        {
            Assert.assert(stimulusDesignerPane.activeElement != null);
            Assert.assert(stimulusDesignerPane.activeElement.stimulusContent is StimulusContentQuestion);

            StimulusContentQuestion questionContent = (StimulusContentQuestion)stimulusDesignerPane.activeElement.stimulusContent;
            Orientation currentOrientation = questionContent.orientation;
            setOrientation(questionContent, newOrientation);
            _history.insert(new StimulusDesignHistoryEntry(
                undo: () => setOrientation(questionContent, currentOrientation),
                redo: () => setOrientation(questionContent, newOrientation)
            ));
        }

        /// <summary>
        /// Follows the setOrientation pattern for an image's marker count: it re-selects the
        /// element, then updates the content model, the image element and the shared control, and
        /// touches the experiment.
        /// </summary>
        private void setImageMarkerCount(StimulusContent content, int newMarkerCount)
        {
            Assert.assert(content is StimulusContentImage);
            StimulusContentImage imageContent = (StimulusContentImage)content;

            ModifiableElement element = stimulusDesignerPane.getContentElement(content);
            stimulusDesignerPane.setActiveContentElement(element);

            Assert.assert(element.child is ImageElement);
            ImageElement image = (ImageElement)element.child;

            imageContent.markerCount = newMarkerCount;
            image.MarkerCount = newMarkerCount;
            _imageMarkerCountProperty.selectedValue = newMarkerCount;
            _experiment.touch();
        }

        /// <summary>
        /// Captures the current count before applying the new one: changing from 1 to 3 records an
        /// undo that restores 1 and a redo that reapplies 3.
        /// </summary>
        private void onImageMarkerCountPropertyEvent(object sender, int newMarkerCount)
        {
            Assert.assert(stimulusDesignerPane.activeElement != null);
            Assert.assert(stimulusDesignerPane.activeElement.stimulusContent is StimulusContentImage);

            StimulusContentImage imageContent = (StimulusContentImage)stimulusDesignerPane.activeElement.stimulusContent;
            int currentMarkerCount = imageContent.markerCount;
            setImageMarkerCount(imageContent, newMarkerCount);
            _history.insert(new StimulusDesignHistoryEntry(
                undo: () => setImageMarkerCount(imageContent, currentMarkerCount),
                redo: () => setImageMarkerCount(imageContent, newMarkerCount)
            ));
        }

        /// <summary>
        /// Forwards the position control's relative offset to the pane as a move of the active
        /// element.
        /// </summary>
        private void onPositionPropertyChanged(object sender, Point2d relativePosition)
        {
            stimulusDesignerPane.move(stimulusDesignerPane.activeElement, relativePosition);
        }

        /// <summary>
        /// Opens a history sequence when a position text box gains focus and closes it when focus
        /// leaves, so the moves typed in between are bracketed together. The assert requires
        /// strictly alternating notifications.
        /// </summary>
        private void onPositionPropertyTextBoxFocusedChanged(object sender, bool textBoxFocused)
        {
            // No event should be left unhandled
            Assert.assert(_textBoxFocused != textBoxFocused);

            _textBoxFocused = textBoxFocused;
            if (_textBoxFocused)
            {
                _history.startSequence();
            }
            else
            {
                _history.closeSequence();
            }
        }

        /// <summary>
        /// Forwards a layering change for the active element to the pane.
        /// </summary>
        private void onZIndexChanged(object sender, ZLayering.ZIndexChange zChange)
        {
            stimulusDesignerPane.changeZIndex(stimulusDesignerPane.activeElement, zChange);
        }

        private void onSizePropertyChanged(object sender, Vector2d size)
        {
            StimulusContent content = stimulusDesignerPane.activeElement.stimulusContent;
            stimulusDesignerPane.resizeElement(stimulusDesignerPane.activeElement, new Rect2d(content.rect.getTopLeft(), size));
        }

        /// <summary>
        /// Reacts to edits reported by the pane. Every tag touches the experiment and refreshes the
        /// version labels, because a touched version is labelled differently.
        /// </summary>
        private void onDesignUpdated(object sender, BaseStimulusContentPane.UpdatedEventArgs designUpdate)
        {
            ModifiableElement element = designUpdate.element;
            StimulusContent content = designUpdate.content;
            switch(designUpdate.tag)
            {
                // After an add, the new element's rect is shown and the add buttons reset, which
                // also unchecks the toggle used to place it.
                case BaseStimulusContentPane.DesignUpdate.ElementAdded:
                    _experiment.touch();
                    Assert.assert(element != null);
                    Assert.assert(content != null);
                    updateVersionBox();
                    resetButtons();
                    positionProperty.update(content.rect, isDraggable: element.draggable, isResizable: element.resizable);
                    break;
                // A removed element can no longer stay selected, so selection, add mode and
                // buttons are reset.
                case BaseStimulusContentPane.DesignUpdate.ElementRemoved:
                    _experiment.touch();
                    updateVersionBox();
                    resetFocus();
                    break;
                case BaseStimulusContentPane.DesignUpdate.ElementChanged:
                    _experiment.touch();
                    Assert.assert(element != null);
                    Assert.assert(content != null);
                    updateVersionBox();
                    positionProperty.update(content.rect, isDraggable: element.draggable, isResizable: element.resizable);
                    break;
                // Node-level changes re-read the background color so the color control matches the
                // node.
                case BaseStimulusContentPane.DesignUpdate.NodeChanged:
                    _experiment.touch();
                    updateVersionBox();
                    backgroundColorControl.color = _activeNode.backgroundColor;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Arms text placement mode. It requires a license and a writable version, and a node that
        /// holds a screen recording accepts no other content, so in that case the toggle is
        /// released instead.
        /// </summary>
        private void onCheckAddText(object sender, RoutedEventArgs e)
        {
            if(!ApplicationEngine.instance.isLicensed())
            {
                return;
            }

            if(stimulusDesignerPane.activeNode.readOnly)
            {
                return;
            }

            if(stimulusDesignerPane.activeNode.screenRecording != null)
            {
                stimulusDesignerPane.setAddMode(StimulusDesignerPane.AddMode.NONE); // As this is a toggle button, we may never allow a button to be pressed
                resetButtons();
            }
            else
            {
                stimulusDesignerPane.setAddMode(StimulusDesignerPane.AddMode.TEXT);
            }
        }

        /// <summary>
        /// Runs the same checks as text and arms question placement mode.
        /// </summary>
        private void onCheckAddQuestion(object sender, RoutedEventArgs e)
        {
            if (!ApplicationEngine.instance.isLicensed())
            {
                return;
            }

            if (stimulusDesignerPane.activeNode.readOnly)
            {
                return;
            }

            if (stimulusDesignerPane.activeNode.screenRecording != null)
            {
                stimulusDesignerPane.setAddMode(StimulusDesignerPane.AddMode.NONE);
                resetButtons();
            }
            else
            {
                stimulusDesignerPane.setAddMode(StimulusDesignerPane.AddMode.QUESTION);
            }
        }

        /// <summary>
        /// Images skip placement mode: they are added straight from a multi-select file dialog,
        /// each file placed at (0, 0).
        /// </summary>
        private void onCheckAddImage(object sender, RoutedEventArgs e)
        {
            if(!ApplicationEngine.instance.isLicensed())
            {
                return;
            }

            if (stimulusDesignerPane.activeNode.readOnly)
            {
                return;
            }

            if (stimulusDesignerPane.activeNode.screenRecording != null)
            {
                stimulusDesignerPane.setAddMode(StimulusDesignerPane.AddMode.NONE);
                resetButtons();
            }

            else
            {
                stimulusDesignerPane.setAddMode(StimulusDesignerPane.AddMode.NONE);

                // A failure on one file stops the loop, and files already added stay.
                // Out-of-memory errors get a message that points at the image format.
                try
                {
                    OpenFileDialog filePicker = new OpenFileDialog();
                    filePicker.Filter = "Image files (*.png;*.jpeg;*.jpg)|*.png;*.jpeg;*.jpg";
                    filePicker.Multiselect = true;
                    filePicker.Title = Tr.t["Open image files"];
                    if (filePicker.ShowDialog() == true)
                    {
                        foreach (var file in filePicker.FileNames)
                        {
                            stimulusDesignerPane.addImage(file, new Point2d(0.0, 0.0));
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (ex is OutOfMemoryException)
                    {
                        MessageWindow oom = new MessageWindow { Owner = Window.GetWindow(this), MessageIcon = MessageWindow.AssetValue.Error };
                        Tr.bind(oom, MessageWindow.WindowTitleProperty, "Image import");
                        Tr.bind(oom, MessageWindow.MessageProperty, "Image could not be loaded. Please check the image format.");
                        oom.ShowDialog();
                    }
                    else
                    {
                        new MessageWindow() { Owner = Window.GetWindow(this), WindowTitle = Tr.t["Error"], Message = Tr.t["Image could not be loaded"] }.ShowDialog();
                    }
                }
                finally
                {
                    // Always releases the toggle, whether the dialog was cancelled, succeeded or
                    // failed.
                    resetButtons();
                }
            }
        }

        /// <summary>
        /// Follows the image flow with an .mp4-only dialog; videos are added without a position.
        /// </summary>
        private void onCheckAddVideo(object sender, RoutedEventArgs e)
        {
            if (!ApplicationEngine.instance.isLicensed())
            {
                return;
            }

            if (stimulusDesignerPane.activeNode.readOnly)
            {
                return;
            }

            if (stimulusDesignerPane.activeNode.screenRecording != null)
            {
                stimulusDesignerPane.setAddMode(StimulusDesignerPane.AddMode.NONE);
                resetButtons();
            }
            else
            {
                stimulusDesignerPane.setAddMode(StimulusDesignerPane.AddMode.NONE);

                try
                {
                    OpenFileDialog filePicker = new OpenFileDialog();
                    filePicker.Filter = "Video files (*.mp4)|*.mp4";
                    filePicker.Multiselect = true;
                    filePicker.Title = Tr.t["Open video files"];
                    if (filePicker.ShowDialog() == true)
                    {
                        foreach (var file in filePicker.FileNames)
                        {
                            stimulusDesignerPane.addVideo(file);
                        }
                    }
                }
                catch (Exception ex)
                {

                    if (ex is OutOfMemoryException)
                    {
                        MessageWindow oom = new MessageWindow { Owner = Window.GetWindow(this), MessageIcon = MessageWindow.AssetValue.Error };
                        Tr.bind(oom, MessageWindow.WindowTitleProperty, "Video import");
                        Tr.bind(oom, MessageWindow.MessageProperty, "Video could not be loaded. Please check the image format.");
                        oom.ShowDialog();
                    }
                    else
                    {
                        MessageWindow oom = new MessageWindow { Owner = Window.GetWindow(this), MessageIcon = MessageWindow.AssetValue.Error };
                        Tr.bind(oom, MessageWindow.WindowTitleProperty, "Video import");
                        Tr.bind(oom, MessageWindow.MessageProperty, "Video could not be loaded.");
                        oom.ShowDialog();
                    }

                }
                finally
                {
                    resetButtons();
                }
            }

        }

        /// <summary>
        /// Replaces the whole design with a screen recording. Existing content is removed first,
        /// and from then on the add handlers refuse further content. Errors show a message, and the
        /// toggle is always released.
        /// </summary>
        private void onCheckAddScreenRecording(object sender, RoutedEventArgs e)
        {
            if (!ApplicationEngine.instance.isLicensed())
            {
                return;
            }

            if (stimulusDesignerPane.activeNode.readOnly)
            {
                return;
            }

            if (stimulusDesignerPane.activeNode.screenRecording != null)
            {
                stimulusDesignerPane.setAddMode(StimulusDesignerPane.AddMode.NONE);
                resetButtons();
            }
            else
            {
                // Runs before the add, so the content is already gone even if adding the recording
                // fails.
                stimulusDesignerPane.removeAll();
                stimulusDesignerPane.setAddMode(StimulusDesignerPane.AddMode.NONE);

                try
                {
                    stimulusDesignerPane.addScreenRecording();
                }
                catch (Exception ex1)
                {
                    if (ex1 is OutOfMemoryException)
                    {
                        MessageWindow oom = new MessageWindow { Owner = Window.GetWindow(this), WindowTitle = Tr.t["Error"], Message = Tr.t["Video could not be loaded. Please check the video format."] };
                        oom.ShowDialog();
                    }
                    else
                    {
                        MessageWindow oom = new MessageWindow { Owner = Window.GetWindow(this), WindowTitle = Tr.t["Error"], Message = Tr.t["Video could not be loaded."] };
                        oom.ShowDialog();
                    }
                }
                finally
                {
                    resetButtons();
                }
            }
        }

        /// <summary>
        /// Rectangle and ellipse placement use the same checks as text.
        /// </summary>
        private void onCheckAddRectangle(object sender, RoutedEventArgs e)
        {
            if (!ApplicationEngine.instance.isLicensed())
            {
                return;
            }

            if (stimulusDesignerPane.activeNode.readOnly)
            {
                return;
            }

            if (stimulusDesignerPane.activeNode.screenRecording != null)
            {
                stimulusDesignerPane.setAddMode(StimulusDesignerPane.AddMode.NONE);
                resetButtons();
            }
            else
            {
                stimulusDesignerPane.setAddMode(StimulusDesignerPane.AddMode.RECTANGLE);
            }
        }

        private void onCheckAddEllipse(object sender, RoutedEventArgs e)
        {
            if (!ApplicationEngine.instance.isLicensed())
            {
                return;
            }

            if (stimulusDesignerPane.activeNode.readOnly)
            {
                return;
            }

            if (stimulusDesignerPane.activeNode.screenRecording != null)
            {
                stimulusDesignerPane.setAddMode(StimulusDesignerPane.AddMode.NONE);
                resetButtons();
            }
            else
            {
                stimulusDesignerPane.setAddMode(StimulusDesignerPane.AddMode.ELLIPSE);
            }
        }

        /// <summary>
        /// AOIs skip the read-only check, matching resetButtons, which keeps the AOI button enabled
        /// on read-only versions. The screen recording rule still applies.
        /// </summary>
        private void onCheckAddAoi(object sender, RoutedEventArgs e)
        {
            if (!ApplicationEngine.instance.isLicensed())
            {
                return;
            }

            if (stimulusDesignerPane.activeNode.screenRecording != null)
            {
                stimulusDesignerPane.setAddMode(StimulusDesignerPane.AddMode.NONE);
                resetButtons();
            }
            else
            {
                stimulusDesignerPane.setAddMode(StimulusDesignerPane.AddMode.AOI);
            }
        }

        /// <summary>
        /// Ignores calls without an active node and names equal to the current one, so a no-op
        /// rename never records a history entry.
        /// </summary>
        private void onSettingsNameChanged(object sender, string newName)
        {
            Assert.assert(_experiment != null);

            if (_activeVersionedNode == null || _activeVersionedNode.name == newName)
            {
                return;
            }

            string oldName = _activeVersionedNode.name;
            setStimulusName(newName);
            _history.insert(new StimulusDesignHistoryEntry(
                undo: () => setStimulusName(oldName),
                redo: () => setStimulusName(newName)
            ));
        }

        /// <summary>
        /// Serves both edits and undo/redo: it sets the versioned node's name, touches the
        /// experiment, and refreshes the header label and the settings control.
        /// </summary>
        private void setStimulusName(string newName)
        {
            _activeVersionedNode.name = newName;
            _experiment.touch();
            nodeNameLabel.Content = newName;
            nodeSettings.updateNodeName(newName);
        }

        #region Command Entry Points
        /// <summary>
        /// Enables commands from the current state. Save needs a touched experiment; copy, delete
        /// and enter need a selection; paste needs a prior copy. Undo and redo need history and are
        /// blocked while the selected child is enabled. Browsing is always off, and any other
        /// command is allowed. Marking the event handled stops further routing.
        /// </summary>
        protected override void onCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Command == CydeTraCommands.save)
            {
                e.CanExecute = (_experiment.touched);
            }
            else if (e.Command == CydeTraCommands.clearFocus)
            {
                e.CanExecute = true;
            }
            else if (e.Command == CydeTraCommands.copy)
            {
                e.CanExecute = stimulusDesignerPane.activeElement != null;
            }
            else if (e.Command == CydeTraCommands.paste)
            {
                e.CanExecute = _copyElement != null;
            }
            else if (e.Command == CydeTraCommands.delete)
            {
                e.CanExecute = stimulusDesignerPane.activeElement != null;
            }
            else if (e.Command == CydeTraCommands.undo)
            {
                e.CanExecute = _history.canUndo && !_isActiveElementEnabled;
            }
            else if (e.Command == CydeTraCommands.redo)
            {
                e.CanExecute = _history.canRedo && !_isActiveElementEnabled;
            }
            else if (e.Command == CydeTraCommands.enter)
            {
                e.CanExecute = stimulusDesignerPane.activeElement != null;
            }
            else if (e.Command == CydeTraCommands.browseForward)
            {
                e.CanExecute = false;
            }
            else if (e.Command == CydeTraCommands.browseBack)
            {
                e.CanExecute = false;
            }
            else
            {
                e.CanExecute = true;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Saves with the same serialize(false) call used when switching experiments or unloading.
        /// </summary>
        protected override void onSave(object sender, ExecutedRoutedEventArgs e)
        {
            Assert.assert(_experiment != null);
            _experiment.serialize(false);
        }
        #endregion
        #region Command Implementation
        /// <summary>
        /// Remembers the selected element; nothing is duplicated until paste.
        /// </summary>
        protected override void onCopy(object sender, ExecutedRoutedEventArgs e)
        {
            if (stimulusDesignerPane.activeElement != null)
            {
                _copyElement = stimulusDesignerPane.activeElement;
            }
        }

        /// <summary>
        /// Duplicates the remembered element's content and adds it to the pane. It then takes the
        /// pane's active element as the next copy source, so repeated pastes copy from the most
        /// recent result.
        /// </summary>
        protected override void onPaste(object sender, ExecutedRoutedEventArgs e)
        {
            if (_copyElement != null)
            {
                StimulusContent sContent = _copyElement.stimulusContent;
                stimulusDesignerPane.addStimulusContent(sContent.copy());

                _copyElement = stimulusDesignerPane.activeElement;
            }
        }

        protected override void onInsert(object sender, ExecutedRoutedEventArgs e)
        {

        }

        /// <summary>
        /// Removes the selected element through the pane.
        /// </summary>
        protected override void onDelete(object sender, ExecutedRoutedEventArgs e)
        {
            if (stimulusDesignerPane.activeElement != null)
            {
                stimulusDesignerPane.remove(stimulusDesignerPane.activeElement);
            }
        }

        /// <summary>
        /// Steps back the shared history, which holds entries from this control and from the pane.
        /// </summary>
        protected override void onUndo(object sender, ExecutedRoutedEventArgs e)
        {
            _history.undo();
        }

        protected override void onRedo(object sender, ExecutedRoutedEventArgs e)
        {
            _history.redo();
        }

        /// <summary>
        /// Nudges the selected element by 0.05 per command; negative y moves it up, positive y
        /// down.
        /// </summary>
        protected override void onMoveUp(object sender, ExecutedRoutedEventArgs e)
        {
            if (stimulusDesignerPane.activeElement != null)
            {
                stimulusDesignerPane.move(stimulusDesignerPane.activeElement, new Vector2d(0.0, -0.05));
            }
        }

        protected override void onMoveDown(object sender, ExecutedRoutedEventArgs e)
        {
            if (stimulusDesignerPane.activeElement != null)
            {
                stimulusDesignerPane.move(stimulusDesignerPane.activeElement, new Vector2d(0.0, 0.05));
            }
        }

        protected override void onMoveLeft(object sender, ExecutedRoutedEventArgs e)
        {
            if (stimulusDesignerPane.activeElement != null)
            {
                stimulusDesignerPane.move(stimulusDesignerPane.activeElement, new Vector2d(-0.05, 0.0));
            }
        }

        protected override void onMoveRight(object sender, ExecutedRoutedEventArgs e)
        {
            if (stimulusDesignerPane.activeElement != null)
            {
                stimulusDesignerPane.move(stimulusDesignerPane.activeElement, new Vector2d(0.05, 0.0));
            }
        }

        /// <summary>
        /// Pans the view by 120 with the opposite sign to the direction: moving focus up shifts the
        /// content by +120 in y.
        /// </summary>
        protected override void onMoveFocusUp(object sender, ExecutedRoutedEventArgs e)
        {
            stimulusDesignerPane.itemsScaleAndTranslate.move(new Vector(0.0, 120.0));
        }

        protected override void onMoveFocusDown(object sender, ExecutedRoutedEventArgs e)
        {
            stimulusDesignerPane.itemsScaleAndTranslate.move(new Vector(0.0, -120.0));
        }

        protected override void onMoveFocusLeft(object sender, ExecutedRoutedEventArgs e)
        {
            stimulusDesignerPane.itemsScaleAndTranslate.move(new Vector(120.0, 0.0));
        }

        protected override void onMoveFocusRight(object sender, ExecutedRoutedEventArgs e)
        {
            stimulusDesignerPane.itemsScaleAndTranslate.move(new Vector(-120.0, 0.0));
        }

        /// <summary>
        /// Prev and Next raise or lower the element by one layer; the Ctrl variants send it to the
        /// top or the bottom.
        /// </summary>
        protected override void onMoveToPrev(object sender, ExecutedRoutedEventArgs e)
        {
            if (stimulusDesignerPane.activeElement != null)
            {
                stimulusDesignerPane.changeZIndex(stimulusDesignerPane.activeElement, ZLayering.ZIndexChange.Up);
            }
        }

        protected override void onMoveToPrevCtrl(object sender, ExecutedRoutedEventArgs e)
        {
            if (stimulusDesignerPane.activeElement != null)
            {
                stimulusDesignerPane.changeZIndex(stimulusDesignerPane.activeElement, ZLayering.ZIndexChange.Top);
            }
        }

        protected override void onMoveToNext(object sender, ExecutedRoutedEventArgs e)
        {
            if (stimulusDesignerPane.activeElement != null)
            {
                stimulusDesignerPane.changeZIndex(stimulusDesignerPane.activeElement, ZLayering.ZIndexChange.Down);
            }
        }

        protected override void onMoveToNextCtrl(object sender, ExecutedRoutedEventArgs e)
        {
            if (stimulusDesignerPane.activeElement != null)
            {
                stimulusDesignerPane.changeZIndex(stimulusDesignerPane.activeElement, ZLayering.ZIndexChange.Bottom);
            }
        }

        /// <summary>
        /// Zooms one step around the pane's center. It is skipped until the control is loaded,
        /// because ActualWidth and ActualHeight are only set after layout.
        /// </summary>
        protected override void onZoomIn(object sender, ExecutedRoutedEventArgs e)
        {
            if (IsLoaded)
            {
                Point focusPoint = new Point(stimulusDesignerPane.ActualWidth * 0.5, stimulusDesignerPane.ActualHeight * 0.5);
                stimulusDesignerPane.itemsScaleAndTranslate.zoom(1, focusPoint);
            }
        }

        protected override void onZoomOut(object sender, ExecutedRoutedEventArgs e)
        {
            if (IsLoaded)
            {
                Point focusPoint = new Point(stimulusDesignerPane.ActualWidth * 0.5, stimulusDesignerPane.ActualHeight * 0.5);
                stimulusDesignerPane.itemsScaleAndTranslate.zoom(-1, focusPoint);
            }
        }

        /// <summary>
        /// Restores the default pan and zoom of the design view.
        /// </summary>
        protected override void onResetView(object sender, ExecutedRoutedEventArgs e)
        {
            stimulusDesignerPane.itemsScaleAndTranslate.resetTranslation();
            stimulusDesignerPane.itemsScaleAndTranslate.resetZoom();
        }

        protected override void onClearFocus(object sender, ExecutedRoutedEventArgs e)
        {
            resetFocus();
        }

        /// <summary>
        /// Toggles the selected element's child between enabled and disabled, ignoring read-only
        /// versions and empty selections. Undo and redo stay disabled while the child is enabled.
        /// </summary>
        protected override void onEnter(object sender, ExecutedRoutedEventArgs e)
        {
            if (!stimulusDesignerPane.activeNode.readOnly && stimulusDesignerPane.activeElement != null)
            {
                if (stimulusDesignerPane.activeElement.child.isEnabled)
                {
                    stimulusDesignerPane.activeElement.child.disable();
                }
                else
                {
                    stimulusDesignerPane.activeElement.child.enable();
                }
            }
        }

        /// <summary>
        /// Passes the play/pause toggle to the pane.
        /// </summary>
        protected override void onTogglePlayPause(object sender, ExecutedRoutedEventArgs e)
        {
            stimulusDesignerPane.nodeTogglePlayPause();
        }
        #endregion

        #endregion
    }
}
