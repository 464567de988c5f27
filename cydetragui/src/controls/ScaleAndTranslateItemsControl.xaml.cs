/*
 * Lets the user drag the items' canvas with the left mouse button and zoom it with the wheel. The
 * transforms themselves are done by a ScaleAndTranslateOnCanvas that is created when the canvas
 * loads. The scalable and movable flags are kept here so they can be applied when that helper is
 * created; zoom and move calls made before then do nothing. A left press captures the mouse and
 * subscribes a move handler that turns each movement into a delta from the previous position, and
 * releasing the button undoes both. Each wheel event zooms one step in the wheel's direction,
 * centred on the last mouse position recorded by the preview handler.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using core.util;

namespace cydetra.gui.controls
{
    /// <summary>
    /// Interaction logic for ScaleAndTranslateItemsControl.xaml
    /// </summary>
    public partial class ScaleAndTranslateItemsControl : ItemsControl
    {
        private ScaleAndTranslateOnCanvas _scalingAndTranslating = null;
        private bool _isScalable = true;
        private bool _isMovable = true;

        private Point _viewLastMouseDown;
        private Point _viewCurrentMouse;
        
        public ScaleAndTranslateItemsControl()
        {
            InitializeComponent();

            Background = Brushes.Transparent;
            PreviewMouseMove += trackMouseMovement;
            MouseLeftButtonDown += onMouseLeftDown;
            MouseLeftButtonUp += onMouseLeftUp;
            MouseWheel += zoomOnMouseWheel;
        }

        /// <summary>
        /// The helper is created only once. Later Loaded events reuse it, and the assertion checks
        /// that they come from the same canvas. After resetControl, the next load builds a new
        /// helper.
        /// </summary>
        private void onCanvasLoaded(object sender, RoutedEventArgs e)
        {
            if (_scalingAndTranslating == null)
            {
                _scalingAndTranslating = new ScaleAndTranslateOnCanvas((Canvas)sender);
                _scalingAndTranslating.setScalable(_isScalable);
                _scalingAndTranslating.setMovable(_isMovable);
            }
            Assert.assert((Canvas)sender == _scalingAndTranslating.canvas);
        }

        /// <summary>
        /// After a reset, zoom, move and the reset calls do nothing until the canvas loads again.
        /// </summary>
        public void resetControl()
        {
            _scalingAndTranslating = null;
            _viewLastMouseDown = new Point();
        }

        public void setScalable(bool scalable)
        {
            _isScalable = scalable;
            _scalingAndTranslating?.setScalable(_isScalable);
        }

        public void setMovable(bool movable)
        {
            _isMovable = movable;
            _scalingAndTranslating?.setMovable(_isMovable);
        }

        public void zoom(int steps, Point at)
        {
            _scalingAndTranslating?.zoom(steps, at);
        }

        public void move(Vector delta)
        {
            _scalingAndTranslating?.move(delta);
        }

        public void resetZoom()
        {
            _scalingAndTranslating?.resetZoom();
        }

        public void resetTranslation()
        {
            _scalingAndTranslating?.resetTranslation();
        }

        /// <summary>
        /// A preview handler runs even when a child handles the move, so the point used for wheel
        /// zoom stays current.
        /// </summary>
        private void trackMouseMovement(object sender, MouseEventArgs e)
        {
            Control control = (Control)sender;
            _viewCurrentMouse = e.GetPosition(control);
        }

        private void onMouseLeftDown(object sender, MouseButtonEventArgs e)
        {
            // If capture fails, no drag starts and the press is left unhandled.
            if (CaptureMouse())
            {
                MouseMove += onMouseMove;
                _viewCurrentMouse = e.GetPosition(this);
                _viewLastMouseDown = _viewCurrentMouse;
                e.Handled = true;
            }
        }

        private void onMouseMove(object sender, MouseEventArgs e)
        {
            if (IsMouseCaptured && e.LeftButton == MouseButtonState.Pressed)
            {
                _viewCurrentMouse = e.GetPosition(this);
                // _viewLastMouseDown is replaced on every move, so each delta is measured from the
                // previous sample. Moving from (10,10) to (13,8) moves by (3,-2), and the next
                // delta is measured from (13,8).
                var delta = _viewCurrentMouse - _viewLastMouseDown;
                _viewLastMouseDown = _viewCurrentMouse;

                move(delta);

                e.Handled = true;
            }
            else if (e.LeftButton == MouseButtonState.Pressed)
            {
                // This happens when we can not CaptureMouse()
                // in onMouseLeftDown.
                MouseMove -= onMouseMove;
            }
        }

        private void onMouseLeftUp(object sender, MouseButtonEventArgs e)
        {
            // Removing a handler that was never added is harmless, so a release without a drag is
            // fine.
            MouseMove -= onMouseMove;
            ReleaseMouseCapture();

            e.Handled = true;
        }

        private void zoomOnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Only the sign of Delta counts: 120 and 240 both zoom one step, and a negative delta
            // zooms out one step.
            if (e.Delta != 0)
            {
                zoom(e.Delta < 0 ? -1 : 1, _viewCurrentMouse);
            }
        }
    }
}
