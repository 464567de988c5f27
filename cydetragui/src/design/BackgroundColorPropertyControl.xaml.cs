/*
 * Reports color changes from a color picker once per mouse press instead of on every intermediate
 * change. A change is held as pending, and a new press discards it. The release publishes it
 * through ColorChangedEvent only if it differs from the last color.
 */
using ColorPicker;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace cydetra.gui.design {
    /// <summary>
    /// Lógica interna para BackgroundColorPropertyControl.xaml
    /// </summary>
    public partial class BackgroundColorPropertyControl : UserControl {
        public event EventHandler<Color> ColorChangedEvent;
        private Color _lastlySelectedColor;

        private Color? _mouseDownClickFilter = null;
        
        public BackgroundColorPropertyControl() {
            InitializeComponent();
            colorPicker.ColorChanged += onPickerColorChanged;
            colorPicker.PreviewMouseDown += onColorPickerPreviewMouseDown;
            colorPicker.MouseUp += onColorPickerMouseUp;
        }

        /// <summary>
        /// Updates the stored color and the picker without raising ColorChangedEvent, and equal
        /// values are skipped.
        /// </summary>
        public Color color/*nome meio estranho para não ser igual ao de referência*/ {
            get { return _lastlySelectedColor; }
            set {
                if(_lastlySelectedColor != value) {
                    _lastlySelectedColor = value;
                    colorPicker.SelectedColor = value;
                }
            }
        }

        private void onPickerColorChanged(object sender, RoutedEventArgs e)
        {
            _mouseDownClickFilter = colorPicker.SelectedColor;
        }

        private void onColorPickerPreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Drops any color left pending from before this press.
            _mouseDownClickFilter = null;
        }

        private void onColorPickerMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (_mouseDownClickFilter.HasValue)
            {
                Color selectedColor = _mouseDownClickFilter.Value;
                _mouseDownClickFilter = null;

                // For example, dragging from red to blue leaves blue pending, so the release
                // stores blue and fires once. A click with no change publishes nothing.
                if (selectedColor != _lastlySelectedColor)
                {
                    _lastlySelectedColor = selectedColor;
                    ColorChangedEvent?.Invoke(this, selectedColor);
                }
            }
        }
    }
}
