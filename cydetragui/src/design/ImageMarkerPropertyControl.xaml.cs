/*
 * Lets the user pick one integer from a caller-supplied list and raises ValueChanged with the
 * picked value. The same list is both the combo box's items and the lookup for selectedValue, so
 * positions and values stay matched.
 */
using core.util;

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace cydetra.gui.design {
    /// <summary>
    /// Interaction logic for ImageMarkerPropertyControl.xaml
    /// </summary>
    public partial class ImageMarkerPropertyControl : UserControl {
        private List<int> _source;

        public event EventHandler<int> ValueChanged;

        public ImageMarkerPropertyControl (List<int> values) {
            Assert.assert(0 < values.Count);

            InitializeComponent();

            _source = values;

            comboBox.ItemsSource = _source;
            comboBox.SelectedIndex = 0;

            // Subscribing after the initial selection keeps construction from raising
            // ValueChanged.
            comboBox.SelectionChanged += onSelectedValueChanged;
        }

        public int selectedValue {
            get { return _source[comboBox.SelectedIndex]; }
            set {
                // If the list holds duplicates, IndexOf selects the first match.
                Assert.assert(_source.Contains(value));
                int idx = _source.IndexOf(value);
                if (comboBox.SelectedIndex != idx) {
                    // Detaching the handler around this change means only user picks raise
                    // ValueChanged.
                    comboBox.SelectionChanged -= onSelectedValueChanged;
                    comboBox.SelectedIndex = idx;
                    comboBox.SelectionChanged += onSelectedValueChanged;
                }
            }
        }

        private void onSelectedValueChanged (object sender, SelectionChangedEventArgs e) {
            ValueChanged?.Invoke(this, selectedValue);
        }
    }
}
