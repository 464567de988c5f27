using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace cydetra.gui.controls
{
    public class ScaleAndTranslateOnCanvas
    {
        private const double ZOOM_STEP_DELTA = 0.2;
        private const int MIN_ZOOM_LEVEL = -10;
        private const int MAX_ZOOM_LEVEL = 8;


        private Canvas _renderCanvas;     // The canvas being displayed/transformed.
        private double _zoomScale = 1;    // Parametrized zooming, performed locally around the view.

        private bool _isScalable;         // Allow zoom of the canvas.
        private bool _isMovable;          // Allow translation of the canvas

        private Vector _moveTranslation;  // Local translation of the canvas.
        private Vector _zoomTranslation;  // Local translation of the canvas as result of zooming at a point.
        private Vector _zoomOriginTranslation; // Local translation of the canvas as result of zooming away from view origin.

        public Canvas canvas
        {
            get { return _renderCanvas; }
        }


        private int _zoomLevel;


        public ScaleAndTranslateOnCanvas(Canvas canvas)
        {
            _renderCanvas = canvas;
            _isScalable = true;
            _isMovable = true;

            _renderCanvas.RenderTransform = new MatrixTransform(Matrix.Identity);
        }

        public void setScalable( bool scalable )
        {
            _isScalable = scalable;
            if (!_isScalable)
            {
                resetZoom();
            }
        }

        public void setMovable( bool movable )
        {
            _isMovable = movable;
            if (!_isMovable)
            {
                resetTranslation();
            }
        }

        public void zoom(int steps, Point at)
        {
            if (_isScalable)
            {
                // Compute total translation so far, and convert to view frame of reference.
                Vector totalTranslationInContent = _moveTranslation + _zoomTranslation;
                Vector totalTranslationInView = toView(totalTranslationInContent);
                
                // Record point's reference before the zoom.
                // In our terminology, "content" is the actual content, "view" is the visible part
                // of the content, i.e. the viewport as seen on this support.
                Point pointInViewBefore = toContent(at) + totalTranslationInContent;

                // Update zoom level and translation.
                _zoomLevel = Math.Clamp(_zoomLevel + steps, MIN_ZOOM_LEVEL, MAX_ZOOM_LEVEL);
                _zoomScale = calculateScale(_zoomLevel);

                _zoomTranslation = toContent(totalTranslationInView) - _moveTranslation;

                Point pointInViewAfter = toContent(at) + _moveTranslation + _zoomTranslation;

                _zoomOriginTranslation += pointInViewAfter - pointInViewBefore;

                updateRenderMatrix();
            }
        }

        public void move( Vector viewMoved )
        {
            if (_isMovable)
            {
                // Flip a coefficient here; This way, it feels like you're dragging the canvas around
                // instead of moving a window on it.
                viewMoved *= -1;

                // When an amount is translated on the viewport, we "counter-translate"
                // the content amount to take the local scale in account.
                Vector contentVectorMoved = toContent(viewMoved) - viewMoved;

                _moveTranslation += viewMoved;
                _zoomTranslation += contentVectorMoved;

                updateRenderMatrix();
            }
        }

        public void resetZoom()
        {
            _zoomLevel = 0;
            _zoomScale = 1;

            _zoomTranslation.X = 0;
            _zoomTranslation.Y = 0;

            _zoomOriginTranslation.X = 0;
            _zoomOriginTranslation.Y = 0;

            updateRenderMatrix();
        }

        public void resetTranslation()
        {
            _moveTranslation.X = 0;
            _moveTranslation.Y = 0;

            _zoomTranslation.X = 0;
            _zoomTranslation.Y = 0;

            _zoomOriginTranslation.X = 0;
            _zoomOriginTranslation.Y = 0;

            updateRenderMatrix();
        }

        private void updateRenderMatrix()
        {
            Matrix tm = Matrix.Identity;

            tm.Translate(_zoomOriginTranslation.X, _zoomOriginTranslation.Y);

            tm.Scale(_zoomScale, _zoomScale);

            tm.Translate(-_moveTranslation.X, -_moveTranslation.Y);

            _renderCanvas.RenderTransform = new MatrixTransform(tm);
        }


        private Vector toContent(Vector a)
        {
            return new Vector(a.X / _zoomScale, a.Y / _zoomScale);
        }

        private Point toContent(Point a)
        {
            return new Point(a.X / _zoomScale, a.Y / _zoomScale);
        }

        private Vector toView(Vector a)
        {
            return new Vector(a.X * _zoomScale, a.Y * _zoomScale);
        }

        private Point inView(Point a)
        {
            return new Point(a.X * _zoomScale, a.Y * _zoomScale);
        }

        private static double calculateScale(int level)
        {
            double scale = Math.Exp(level * ZOOM_STEP_DELTA);
            core.util.Assert.assert(0 < scale, "Scaling function must generate only positive values.");
            return scale;
        }

    }
}
