/*
 * A numbered marker for an image viewer. Right-clicking its label opens a context menu whose
 * Delete item raises DeleteImageMarkerEvent with the marker as sender, and removal is left to
 * whoever subscribes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace cydetra.gui.controls
{
    // Custom marker shown in the image viewer; it can be deleted through its context menu
    public partial class ImageMarkerControl : UserControl
    {
        public int ID                           { get; set; }
        public Point RelPosition                = new Point(0, 0);

        public event EventHandler DeleteImageMarkerEvent;

        public ImageMarkerControl()
        {
            InitializeComponent();
        }

        void onMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The menu is looked up from this control's resources on every right-click.
            ContextMenu contextMenu     = FindResource("deleteLabelMenu") as ContextMenu;
            contextMenu.PlacementTarget = sender as Button;
            contextMenu.IsOpen          = true;
        }

        void onDeleteImageMarker(object sender, RoutedEventArgs e)
        {
            DeleteImageMarkerEvent?.Invoke(this, e);
        }
    }
}
