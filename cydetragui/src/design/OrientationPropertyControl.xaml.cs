/*
 * Offers Vertical and Horizontal in a combo box and raises OrientationChangedEvent with the chosen
 * WPF Orientation when the user changes it. The mapping is by index: 0 is Vertical and any other
 * index is Horizontal.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;

using WindowsOrientation = System.Windows.Controls.Orientation;

namespace cydetra.gui.design {
    /// <summary>
    /// Interaction logic for OrientationPropertyControl.xaml
    /// </summary>
    public partial class OrientationPropertyControl : UserControl {
        public event EventHandler<WindowsOrientation> OrientationChangedEvent;

        public OrientationPropertyControl () {
            InitializeComponent();

            this.comboOrientation.ItemsSource = new List<string>() { "Vertical", "Horizontal" };
            this.comboOrientation.SelectedIndex = 0;

            // Subscribing after the initial selection keeps construction from raising the event.
            this.comboOrientation.SelectionChanged += onOrientationSelectionChanged;
        }

        public WindowsOrientation selectedOrientation {
            get {
                return (comboOrientation.SelectedIndex == 0) ? WindowsOrientation.Vertical : WindowsOrientation.Horizontal;
            }
            set {
                // Comparing first skips writes that change nothing. The handler is detached so
                // that setting the orientation from code raises no event.
                if (selectedOrientation != value) {
                    comboOrientation.SelectionChanged -= onOrientationSelectionChanged;
                    comboOrientation.SelectedIndex = (value == WindowsOrientation.Vertical) ? 0 : 1;
                    comboOrientation.SelectionChanged += onOrientationSelectionChanged;
                }
            }
        }

        private void onOrientationSelectionChanged (object sender, SelectionChangedEventArgs e) {
            OrientationChangedEvent?.Invoke(this, selectedOrientation);
        }
    }
}
