/*
 * Wraps a BaseContentElement child in a UserControl that can show a bounding box, eight resize
 * handles and a drag cursor. It never moves or resizes itself in response to the mouse. Its mouse
 * handlers record in _task which handle, or the body, was pressed, and republish down, move and up
 * as custom events carrying that task, so a listener does the geometry work. The scaling methods
 * size the wrapper and pass the same values to the child. A command binding lets an animated child
 * answer play/pause.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using core.input;
using core.project;
using core.util;

namespace cydetra.gui.stimulus
{
    public partial class ModifiableElement : UserControl
    {
        #region Custom ArgsClass

        /// <summary>
        /// Pairs the current ModificationTask with the raw mouse arguments, so a listener can tell
        /// a drag, a resize on one edge or corner, and an idle move apart.
        /// </summary>
        public class CustomMoveEventArgs : EventArgs
        {
            public ModificationTask task;
            public MouseEventArgs args;
        }

        public class CustomButtonEventArgs : EventArgs
        {
            public ModificationTask task;
            public MouseButtonEventArgs args;
        }

        #endregion

        #region CustomEventstuff

        public event EventHandler<CustomButtonEventArgs> ElementMouseButtonDownEvent;
        public event EventHandler<CustomButtonEventArgs> ElementMouseButtonUpEvent;
        public event EventHandler<CustomMoveEventArgs> ElementMoveEvent;

        #endregion

        #region subelements

        public string name;
        public int uid;
        /// <summary>
        /// setChild adds content to the grid but does not assign this field, so scaling, disabling
        /// and commands reach a child only when this field is set as well.
        /// </summary>
        public BaseContentElement child = null;
        public Point origin;
        public StimulusContent stimulusContent = null;
        public bool ChangableOverTime = false;

        #endregion

        public ModifiableElement()
        {
            InitializeComponent();
            _task = ModificationTask.none;
            ChangableOverTime = false;
            // Next's upper bound is exclusive, so uid falls in 1 to Int32.MaxValue - 1; collisions
            // between elements are not checked.
            uid = ThreadSafeRandom.instance.Next(1, Int32.MaxValue);
        }

        #region Properties

        public bool resizable
        {
            get => _resizable;
            set => _resizable = value;
        }

        /// <summary>
        /// The setter applies the change at once: the cursor becomes SizeAll when enabled and Arrow
        /// when disabled.
        /// </summary>
        public bool draggable
        {
            get => _draggable;
            set
            {
                _draggable = value;
                if (_draggable)
                {
                    showDragModifier();
                }
                else
                {
                    hideDragModifier();
                }
            }
        }

        #endregion

        #region Scaling

        /// <summary>
        /// The wrapper takes the unscaled size times the factors, for example 200x100 at 0.5x0.5
        /// becomes 100x50. The child receives the unscaled values and the factors so it can scale
        /// itself.
        /// </summary>
        public void SetScale(double newWidth, double newHeight, double scaleX, double scaleY)
        {
            this.Width = newWidth * scaleX;
            this.Height = newHeight * scaleY;
            child?.setScale(newWidth, newHeight, scaleX, scaleY);
        }

        public void SetLeft(double newWidth, double scaleX)
        {
        }

        public void SetWidth(double newWidth, double scaleX)
        {
            this.Width = newWidth * scaleX;
            child?.setWidth(newWidth, scaleX);
        }

        public void SetHeight(double newHeight, double scaleY)
        {
            this.Height = newHeight * scaleY;
            child?.setHeight(newHeight, scaleY);
        }

        #endregion

        #region ShowHideModifier

        /// <summary>
        /// The content spans five grid rows and columns, so it is laid out across that area rather
        /// than in a single cell.
        /// </summary>
        public void setChild(BaseContentElement contentControl)
        {
            this.grid.Children
                .Add(contentControl);
            Grid.SetRowSpan(contentControl, 5);
            Grid.SetColumnSpan(contentControl, 5);
        }

        /// <summary>
        /// The bounding box serves as the flag for all handles, because showResizeModifier and
        /// hideResizeModifier switch it together with them.
        /// </summary>
        public bool IsShowModifier()
        {
            return boundingbox.Visibility == Visibility.Visible;
        }

        /// <summary>
        /// Does nothing unless resizable is set. Focus moves keyboard focus here, so
        /// keyboard-routed commands such as play/pause start from this element.
        /// </summary>
        public void showResizeModifier()
        {
            if (resizable)
            {
                boundingbox.Visibility = Visibility.Visible;


                lefttop.Visibility = Visibility.Visible;
                top.Visibility = Visibility.Visible;
                righttop.Visibility = Visibility.Visible;
                right.Visibility = Visibility.Visible;
                rightbottom.Visibility = Visibility.Visible;
                bottom.Visibility = Visibility.Visible;
                leftbottom.Visibility = Visibility.Visible;
                left.Visibility = Visibility.Visible;

                this.Focus();
            }
        }

        public void hideResizeModifier()
        {
            // Hidden, unlike Collapsed, keeps the handles' layout space. The child is disabled
            // here whether or not the element is resizable.
            boundingbox.Visibility = Visibility.Hidden;

            lefttop.Visibility = Visibility.Hidden;
            top.Visibility = Visibility.Hidden;
            righttop.Visibility = Visibility.Hidden;
            right.Visibility = Visibility.Hidden;
            rightbottom.Visibility = Visibility.Hidden;
            bottom.Visibility = Visibility.Hidden;
            leftbottom.Visibility = Visibility.Hidden;
            left.Visibility = Visibility.Hidden;
            child?.disable();
        }

        private void showDragModifier()
        {
            if (draggable)
            {
                this.Cursor = Cursors.SizeAll;
                this.Focus();
            }
        }

        private void hideDragModifier()
        {
            this.Cursor = Cursors.Arrow;
        }

        #endregion

        #region Buttonclicks

        /// <summary>
        /// Each handle handler only stores which edge or corner was pressed; onMouseDown and
        /// onSizeHandleMove read the value and pass it on.
        /// </summary>
        private void onTopLeftDown(object s, EventArgs e)
        {
            _task = ModificationTask.lefttop;
        }

        private void onTopDown(object s, EventArgs e)
        {
            _task = ModificationTask.top;
        }

        private void onTopRightDown(object s, EventArgs e)
        {
            _task = ModificationTask.righttop;
        }

        private void onLeftDown(object s, EventArgs e)
        {
            _task = ModificationTask.left;
        }

        private void onRightDown(object s, EventArgs e)
        {
            _task = ModificationTask.right;
        }

        private void onBotLeftDown(object s, EventArgs e)
        {
            _task = ModificationTask.leftbottom;
        }

        private void onBottomDown(object s, EventArgs e)
        {
            _task = ModificationTask.bottom;
        }

        private void onBotRightDown(object s, EventArgs e)
        {
            _task = ModificationTask.rightbottom;
        }

        #endregion

        #region button up/down/moving

        /// <summary>
        /// Reports moves over a handle with the current task; unlike onMouseMove it leaves
        /// e.Handled untouched.
        /// </summary>
        private void onSizeHandleMove(object sender, MouseEventArgs e)
        {
            ElementMoveEvent?.Invoke(this, new CustomMoveEventArgs()
            {
                task = this._task,
                args = e
            });
        }

        private void onMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only single clicks start a modification, and double clicks pass on unhandled. When
            // no handle has set a task, the press is on the body and becomes a position drag.
            if (e.ClickCount == 1)
            {
                if (_task == ModificationTask.none)
                {
                    _task = ModificationTask.position;
                }

                ElementMouseButtonDownEvent?.Invoke(this, new CustomButtonEventArgs()
                {
                    task = _task,
                    args = e
                });
                e.Handled = true;
            }
        }

        private void onMouseUp(object sender, MouseButtonEventArgs e)
        {
            // The task is reset before the event is raised, so the up event always carries none.
            _task = ModificationTask.none;

            ElementMouseButtonUpEvent?.Invoke(this, new CustomButtonEventArgs()
            {
                task = _task,
                args = e
            });
            e.Handled = true;
        }

        private void onMouseMove(object sender, MouseEventArgs e)
        {
            ElementMoveEvent?.Invoke(this, new CustomMoveEventArgs()
            {
                task = _task,
                args = e
            });
            // Marking the move handled stops it from bubbling to parent elements.
            e.Handled = true;
        }

        #endregion

        #region CommandBindings

        /// <summary>
        /// Without a child, CanExecute keeps its default of false. Handled mirrors isAnimated, so
        /// for a child that is not animated the query continues up the tree.
        /// </summary>
        private void onCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (child == null)
            {
                return;
            }

            if (e.Command == CydeTraCommands.togglePlayPause)
            {
                e.CanExecute = child.isAnimated;
                e.Handled = child.isAnimated;
            }
        }

        private void onTogglePlayPause(object sender, ExecutedRoutedEventArgs e)
        {
            child?.togglePlayPause();
        }

        #endregion

        #region Fields

        #region enums

        /// <summary>
        /// none is the idle state and position means dragging the whole element; the other eight
        /// name the handle being dragged.
        /// </summary>
        public enum ModificationTask
        {
            lefttop,
            top,
            righttop,
            right,
            rightbottom,
            bottom,
            leftbottom,
            left,
            position,
            none
        };

        #endregion

        #region private filed

        private bool _draggable = false;
        private bool _resizable = false;
        private bool _editable = false;
        private ModificationTask _task;

        #endregion

        #endregion
    }
}
