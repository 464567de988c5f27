/*
 * Draws the current display layout as scaled, centered MonitorSubControl children on monitorCanvas
 * and tracks which of them the user has selected. The control subscribes to the DisplayListener
 * change event in its constructor and in onLoaded, and unsubscribes on unload. Each change
 * rebuilds the whole canvas on the dispatcher thread. A rebuild takes the bounding box of all
 * displays and fits it inside the canvas with padding. It then preselects the display named in the
 * app settings, or else the primary one, and wires each sub-control's radio event to update the
 * selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using core.settings;

namespace cydetra.gui.design
{
    public partial class MonitorControl : UserControl
    {
        /// <summary>
        /// Sub-control whose radio button is currently checked; it stays null until a rebuild or a
        /// click sets it.
        /// </summary>
        private MonitorSubControl _selectedMonitorControl;
        private List<MonitorSubControl> _allMonitorControls;

        /// <summary>
        /// Null while no sub-control is selected.
        /// </summary>
        public DisplaySettings selectedDisplay => _selectedMonitorControl?.settings;

        public MonitorControl()
        {
            InitializeComponent();

            DisplayListener.instance.displaySettingsChangeEvent += onDisplaySettingsChanged;
            Unloaded += onUnloaded;
            _allMonitorControls = new List<MonitorSubControl>();
        }

        private void onDisplaySettingsChanged(object sender, DisplayListener.DisplayNativeEventArgs args)
        {
            resetMonitorVisualizationInvoke(args);
        }

        private void onUnloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            DisplayListener.instance.displaySettingsChangeEvent -= onDisplaySettingsChanged;
        }

        private void onLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Removing the handler before adding it keeps it from being attached twice, since the
            // constructor has already subscribed once.
            DisplayListener.instance.displaySettingsChangeEvent -= onDisplaySettingsChanged;
            DisplayListener.instance.displaySettingsChangeEvent += onDisplaySettingsChanged;
            resetMonitorVisualization(DisplayListener.instance.getDisplays());
        }

        /// <summary>
        /// Dispatcher.Invoke runs the rebuild on the control's own thread because it replaces
        /// canvas children; any exception from the invoke or the rebuild is swallowed.
        /// </summary>
        private void resetMonitorVisualizationInvoke(DisplayListener.DisplayNativeEventArgs args)
        {
            try
            {
                Dispatcher.Invoke(() => { resetMonitorVisualization(args.displays); });
            }
            catch (Exception)
            {
            }
        }

        private void onRadioButtonChecked(object sender, MonitorSubControl nextMonitorControl)
        {
            _selectedMonitorControl = nextMonitorControl;
        }

        private void resetMonitorVisualization(List<DisplaySettings> displays)
        {
            // Handlers are detached from the old children before they are cleared, so discarded
            // sub-controls can no longer change the selection; each child is cast to
            // MonitorSubControl by the foreach.
            foreach (MonitorSubControl monitorSubControl in monitorCanvas.Children)
            {
                monitorSubControl.radioButtonChecked -= onRadioButtonChecked;
            }

            _allMonitorControls.Clear();
            monitorCanvas.Children.Clear();

            // Bounding box of all displays in desktop coordinates; Min and Max throw on an empty
            // list. Example: a 1920 wide display at X = -1920 beside a 2560 wide one at X = 0
            // gives left -1920, right 2560 and width 4480.
            double absoluteLeft = displays.Min(rect => rect.Bounds.X);
            double absoluteRight = displays.Max(rect => rect.Bounds.X + rect.Bounds.Width);
            double absoluteTop = displays.Min(rect => rect.Bounds.Y);
            double absoluteBottom = displays.Max(rect => rect.Bounds.Y + rect.Bounds.Height);
            double monitorAreaWidth = absoluteRight - absoluteLeft;
            double monitorAreaHeight = absoluteBottom - absoluteTop;

            double padding = 20;

            // The width-based scale is used unless the canvas is relatively wider than the display
            // area, in which case height is the limit. Example: a 400x300 canvas (ratio 1.33)
            // against a 4480x1440 area (ratio 3.11) keeps (400 - 20) / 4480 ≈ 0.0848.
            double scale = (monitorCanvas.ActualWidth - padding) / monitorAreaWidth;
            double canvasRation = monitorCanvas.ActualWidth / monitorCanvas.ActualHeight;
            double monitorAreaRatio = monitorAreaWidth / monitorAreaHeight;
            if (canvasRation > monitorAreaRatio)
            {
                scale = (monitorCanvas.ActualHeight - padding) / monitorAreaHeight;
            }

            // If neither the saved identifier nor a primary display matches, the index stays -1
            // and no sub-control is checked.
            int displayIndex =
                displays.FindIndex(setting => setting.IdentifierName == GlobalSettings.appSettings.display);
            if (displayIndex == -1)
            {
                displayIndex = displays.FindIndex(setting => setting.isPrimary);
            }

            for (int i = 0; i < displays.Count; i++)
            {
                var monitorControl = new MonitorSubControl(displays[i])
                {
                    Width = displays[i].Bounds.Width * scale,
                    Height = displays[i].Bounds.Height * scale
                };
                monitorControl.radioButtonChecked += onRadioButtonChecked;
                monitorControl.setChecked(i == displayIndex);
                _allMonitorControls.Add(monitorControl);
                monitorCanvas.Children.Add(monitorControl);

                if (i == displayIndex)
                {
                    _selectedMonitorControl = monitorControl;
                }

                // These offsets center the scaled area and do not depend on i. With the example
                // above, 400 - 4480 * 0.0848 ≈ 20, giving a left offset of about 10.
                double relativeCanvasLeft = (monitorCanvas.ActualWidth - (monitorAreaWidth * scale)) / 2;
                double relativeCanvasTop = (monitorCanvas.ActualHeight - (monitorAreaHeight * scale)) / 2;

                // Subtracting the area's left and top puts the outermost display at the edge. The
                // display at X = 0 lands at (0 + 1920) * 0.0848 + 10 ≈ 172.8.
                Canvas.SetLeft(monitorControl, (displays[i].Bounds.X - absoluteLeft) * scale + relativeCanvasLeft);
                Canvas.SetTop(monitorControl, (displays[i].Bounds.Y - absoluteTop) * scale + relativeCanvasTop);
            }
        }
    }
}
