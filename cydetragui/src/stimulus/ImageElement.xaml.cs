/*
 * Builds stimulus content elements, including an image on which the user places, drags and deletes
 * markers. The factories decide what area-of-interest and screen-recording content become in
 * presentation and in replay. In ImageElement, a click on the canvas creates a marker and starts
 * dragging it at once. Mouse capture keeps move and release events on that marker. The release
 * reports the marker's list index and relative position through MarkerPositionEvent, and a
 * deletion reports the freed index with a Delete tag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using cydetra.gui.controls;
using core.project;
using core.util;
using cydetra.gui.design;
using System.Windows.Input;

namespace cydetra.gui.stimulus
{
    /// <summary>
    /// During presentation, area-of-interest and screen-recording content both become an empty
    /// element, and other content types are left to the base factory.
    /// </summary>
    public class PresentationContentElementFactory : BaseContentElementFactory
    {
        protected override BaseContentElement createContentControlImpl(StimulusContentAoi aoi, core.presentation.DataManager datamanager)
        {
            return new EmptyElement();
        }

        protected override BaseContentElement createContentControlImpl(StimulusContentScreenRecording stimulusContent, core.presentation.DataManager datamanager)
        {
            return new EmptyElement();
        }
    }

    public class ReplayContentElementFactory : BaseContentElementFactory
    {
        /// <summary>
        /// While false, which is its default, areas of interest become empty elements; when true,
        /// the base factory builds them.
        /// </summary>
        public bool showAOI { get; set; }
        protected override BaseContentElement createContentControlImpl(StimulusContentAoi aoi, core.presentation.DataManager datamanager)
        {
            if (!showAOI)
            {
                return new EmptyElement();
            }
            else
            {
                return base.createContentControlImpl(aoi, datamanager);
            }
        }

        protected override BaseContentElement createContentControlImpl(StimulusContentScreenRecording stimulusContent, core.presentation.DataManager datamanager)
        {
            // The stimulus content is not passed on, so the video element is created only with an
            // empty string.
            return new VideoElement(string.Empty);
        }
    }

    /// <summary>
    /// Interaction logic for ImageElement.xaml
    /// </summary>
    public partial class ImageElement : BaseContentElement
    {
        /// <summary>
        /// Caps how many markers onMouseDown creates; with 0 none can be placed, and deleting a
        /// marker frees a slot.
        /// </summary>
        public int MarkerCount { get; set; }

        /// <summary>
        /// markerIndex is the marker's position in the list when the event fires, not its ID, so
        /// after a Delete the later markers' indices shift down by one; relPosition is a fraction
        /// of the element's actual size and is (0,0) for Delete.
        /// </summary>
        public class MarkerPositionChangedEventArgs : EventArgs
        {
            public MarkerTag tag;
            public int markerIndex;
            public Point relPosition;
        }

        public enum MarkerTag
        {
            Add,
            Delete
        }

        public event EventHandler <MarkerPositionChangedEventArgs> MarkerPositionEvent;

        // -- P U B L I C ----------------------------------

        bool _isEnabled = false;
        public override bool isEnabled { get { return _isEnabled; } }

        /// <summary>
        /// When isMarkable is false, every mouse handler returns at once, so no marker can be
        /// placed or moved.
        /// </summary>
        public ImageElement(bool isMarkable)
        {
            InitializeComponent();
            _isMarkable = isMarkable;

            _isDragging = false;
            _markers = new List<ImageMarkerControl>();
        }
        
        // Dependency Property
        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register("ImageSourceBinding", typeof(ImageSource),
            typeof(ImageElement), new FrameworkPropertyMetadata(null));

        // .NET Property wrapper
        public ImageSource Source
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        /// <summary>
        /// Only the factors are stored; onMouseDown uses them to scale each new marker and its tip
        /// offset.
        /// </summary>
        public override void setScale(double newWidth, double newHeight, double scaleX, double scaleY)
        {
            _scaleX = scaleX;
            _scaleY = scaleY;
        }
        public override void setWidth(double newWidth, double scaleX)
        {
            _scaleX = scaleX;
        }
        public override void setHeight(double newHeight, double scaleY)
        {
            _scaleY = scaleY;
        }

        /// <summary>
        /// Keeps the offset between the click and the marker's top-left corner, so the grabbed
        /// point stays under the pointer during the drag; handling the event stops it from bubbling
        /// further up the element tree.
        /// </summary>
        private void onMarkerMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!_isMarkable)
            {
                return;
            }
            UIElement uiElement = (ImageMarkerControl)sender;

            double left = Canvas.GetLeft(uiElement);
            double top = Canvas.GetTop(uiElement);
           
            _initialClickPosition = e.GetPosition(mainCanvas);
            _delta = new Point(_initialClickPosition.X - left, _initialClickPosition.Y - top);

            _isDragging = true;
            uiElement.CaptureMouse();

            e.Handled = true;
        }
        private void onMarkerMouseMove(object sender, MouseEventArgs e)
        {
            if (!_isMarkable)
            {
                return;
            }
            if (!_isDragging)
            {
                return;
            }

            Point newPosition = e.GetPosition(mainCanvas);
            ImageMarkerControl item = (ImageMarkerControl)sender;

            // Rounds to whole pixels; e.g. at scale 1 on a 400x200 element, a click at (200,100)
            // puts the marker at (185,70) with delta (15,30), and moving to (220,100) gives
            // (205,70) and relative position (0.55, 0.5).
            double newX = Math.Round(newPosition.X - _delta.X);
            double newY = Math.Round(newPosition.Y - _delta.Y);

            // Adding the tip offset back turns the top-left corner into the pointed-at spot,
            // matching how onMouseDown computed the first relative position.
            Point relPosition = new Point((newX + _guiElementOffset.X) / ActualWidth, (newY + _guiElementOffset.Y) / ActualHeight);
            int id = (sender as ImageMarkerControl).ID;
            _markers.Find(x => x.ID == id).RelPosition = relPosition;
            Canvas.SetLeft(item, newX);
            Canvas.SetTop(item, newY);

            e.Handled = true;
        }
        private void onMarkerMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!_isMarkable)
            {
                return;
            }

            // A release that did not follow a press on a marker raises no event.
            if (!_isDragging)
            {
                return;
            }

            _isDragging = false;

            ImageMarkerControl uiElement = (ImageMarkerControl)sender;
            uiElement.ReleaseMouseCapture();

            int id = (sender as ImageMarkerControl).ID;

            int index = _markers.FindIndex(x => x.ID == id);
            // New markers and moved ones are both reported with the Add tag.
            MarkerPositionChangedEventArgs markerPosArgs = new MarkerPositionChangedEventArgs
            {
                markerIndex = index,
                relPosition = uiElement.RelPosition,
                tag = MarkerTag.Add
            };
            MarkerPositionEvent?.Invoke(this, markerPosArgs);
            e.Handled = true;
        }
        private void onMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!_isMarkable)
            {
                return;
            }
            if (_markers.Count < MarkerCount)
            {
                Point markerPos = e.GetPosition(mainCanvas);
                // Places the marker 15 by 30 units, times the current scale, up and left of the
                // click, so that point of the marker lands on the click; the offset is kept for
                // later drags.
                _guiElementOffset = new Point(15 * _scaleX, 30 * _scaleY);
                double posX = markerPos.X - _guiElementOffset.X;
                double posY = markerPos.Y - _guiElementOffset.Y;
                Point relPos = new Point(markerPos.X / ActualWidth, markerPos.Y / ActualHeight);
                ImageMarkerControl control;

                // _markerCounter only grows, so IDs stay unique after deletions, while list
                // indices do not.
                control = new ImageMarkerControl()
                {
                    ID = _markerCounter,
                    RenderTransform = new ScaleTransform(_scaleX, _scaleY),
                    RelPosition = relPos
                };
                control.MouseLeftButtonDown += onMarkerMouseDown;
                control.MouseLeftButtonUp += onMarkerMouseUp;
                control.MouseMove += onMarkerMouseMove;
                control.DeleteImageMarkerEvent += onDeleteMarkerEvent;

                _markerCounter++;

                _markers.Add(control);
                mainCanvas.Children.Add(control);
                Canvas.SetLeft(control, posX);
                Canvas.SetTop(control, posY);

                // Starts dragging immediately, so the press that creates a marker can also move
                // it, and its release raises the Add event.
                onMarkerMouseDown(control, e);
            }
            
        }
        private void onDeleteMarkerEvent(object sender, EventArgs e)
        {
            Assert.assert(sender is ImageMarkerControl);

            int id = (sender as ImageMarkerControl).ID;

            // The same index is removed from both the canvas children and the list, so the two
            // must hold the markers in the same order.
            int index = _markers.FindIndex(x => x.ID == id);
            mainCanvas.Children.RemoveAt(index);
            _markers.RemoveAt(index);

            MarkerPositionChangedEventArgs markerPosArgs = new MarkerPositionChangedEventArgs
            {
                markerIndex = index,
                relPosition = new Point(),
                tag = MarkerTag.Delete
            };
            MarkerPositionEvent?.Invoke(this, markerPosArgs);
        }

        public override void enable()
        {
            _isEnabled = true;
            // Lifts the element to the top of its panel's z-order while enabled; disable restores
            // it.
            parent.setZIndexInPanel(int.MaxValue);
        }
        public override void disable()
        {
            parent.resetZIndexInPanel();
            _isEnabled = false;
        }

        private bool _isDragging;
        private Point _initialClickPosition;
        private Point _delta;
        private double _scaleX;
        private double _scaleY;
        private bool _isMarkable;
        private int _markerCounter;
        private List<ImageMarkerControl> _markers;
        private Point _guiElementOffset;
    }
}
