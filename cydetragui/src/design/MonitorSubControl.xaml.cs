/*
 * Shows one display's rendering name beside a radio button. Checking it stores that display's
 * identifier as the application's display setting. It then notifies listeners, passing the control
 * itself so a parent can tell which monitor was chosen.
 */
using core.settings;

using System;
using System.Windows;
using System.Windows.Controls;

using static core.settings.DisplaySettings;

namespace cydetra.gui.design {
    /// <summary>
    /// Interaction logic for MonitorSubControl.xaml
    /// </summary>
    public partial class MonitorSubControl : UserControl {
        public event EventHandler<MonitorSubControl> radioButtonChecked;

        public DisplaySettings settings { get; private set; }

        public MonitorSubControl (DisplaySettings settings_) {
            InitializeComponent();

            settings = settings_;
            this.monitorName.Content = settings.RenderingName;
        }

        public void setChecked (bool checkedValue) {
            this.monitorRadioButton.IsChecked = checkedValue;
        }

        private void onChecked (object sender, RoutedEventArgs e) {
            // The global setting is written before notifying, so listeners already see the new
            // value.
            GlobalSettings.appSettings.display = settings.IdentifierName;
            radioButtonChecked?.Invoke(this, this);
        }
    }
}
