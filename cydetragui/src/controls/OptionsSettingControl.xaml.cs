/*
 * Edits one setting, or a setting paired with an enable switch, as a single row. A ListEntry is
 * shown in a combo box, and a NumericEntry as a toggle button if it is boolean or as a text box
 * otherwise; an optional enable entry decides whether the list can be used. Each updateControl
 * overload calls resetControl to detach the old entries, stores the new ones, and adds the widgets
 * it needs to valuesPanel. It then draws the state with updateUI and finally subscribes to the
 * entries' Changed events in updateControlEnd. User input writes to the entries, and their Changed
 * events redraw the row. _updateUI keeps the widget handlers from writing back while the row is
 * being drawn.
 */
using core.settings;
using core.util;
using cydetra.gui.project;
using cydetra.localization;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace cydetra.gui.controls
{
    /// <summary>
    /// Interaction logic for OptionsSettingControl.xaml
    /// </summary>
    public partial class OptionsSettingControl : UserControl
    {
        /// <summary>
        /// These are the entries currently shown. Each is null when the overload in use does not
        /// supply it, and updateUI skips every null part.
        /// </summary>
        private ListEntry _choiceEntry;
        private NumericEntry _valueEntry, _enableEntry;

        /// <summary>
        /// This flag is true while the widgets are being set from the entries. The selection and
        /// toggle handlers check it so that changes made by the code itself are not saved back into
        /// the entries.
        /// </summary>
        private bool _updateUI = false;
        private string _formatString;
        /// <summary>
        /// Holds two placeholder lines shown instead of real options. Index 0 says the setting is
        /// disabled, and index 1 says it cannot be configured. updateUI selects one by index.
        /// </summary>
        private List<string> _infoContent;
        private ComboBox _optionsBox;
        private TextBox _valueBox;
        private ToggleButtonUserControl _optionsButton, _enableButton;

        public OptionsSettingControl()
        {
            InitializeComponent();

            _infoContent = new List<string>();

            // The widgets are built once and only moved in and out of valuesPanel by each
            // updateControl call.
            _optionsBox = new ComboBox() { HorizontalAlignment = HorizontalAlignment.Stretch };
            _optionsBox.SelectionChanged += onOptionSelectionChanged;

            _valueBox = new TextBox() { HorizontalAlignment = HorizontalAlignment.Stretch };

            _optionsButton = new ToggleButtonUserControl()
            {
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(5, 0, 0, 0),
                Style = (Style)FindResource("ToggleButtonStyle")
            };
            _optionsButton.ToggleSystemEvent += onOptionClicked;

            _enableButton = new ToggleButtonUserControl()
            {
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(5, 0, 0, 0),
                Style = (Style)FindResource("ToggleButtonStyle")
            };
            _enableButton.ToggleSystemEvent += onEnableClicked;

            DockPanel.SetDock(_optionsBox, Dock.Left);
            DockPanel.SetDock(_optionsButton, Dock.Right);
            DockPanel.SetDock(_enableButton, Dock.Right);
        }

        /// <summary>
        /// _updateUI is set first because clearing ItemsSource below can raise SelectionChanged.
        /// With the flag unset, onOptionSelectionChanged would then write into _choiceEntry, which
        /// is already null by that point.
        /// </summary>
        private void resetControl(string title, string tooltip)
        {
            _updateUI = true;

            // Unsubscribing before dropping the references stops the previous entries from
            // redrawing this row after it is reused.
            if (_choiceEntry != null) _choiceEntry.Changed -= onEntryChanged;
            if (_valueEntry != null) _valueEntry.Changed -= onEntryChanged;
            if (_enableEntry != null) _enableEntry.Changed -= onEntryChanged;
            _choiceEntry = null;
            _valueEntry = null;
            _enableEntry = null;

            _optionsBox.ItemsSource = null;
            _optionsBox.Text = null;
            _enableButton.enableInvoked();
            _optionsButton.enableInvoked();

            _infoContent.Clear();
            var disabled = Tr.t["disabled"];
            _infoContent.Add(title + " " + disabled + ".");
            _infoContent.Add("Cannot configure " + title + ".");

            Tr.bind(_titleLabel, Label.ContentProperty, title);
            Tr.bind(_titleLabel, Label.ToolTipProperty, tooltip);
            Tr.bind(_optionsBox, ComboBox.ToolTipProperty, tooltip);
            valuesPanel.Children.Clear();
        }

        /// <summary>
        /// Subscribing only after the first draw and then clearing the flag means that only later
        /// entry changes and real user input take effect.
        /// </summary>
        private void updateControlEnd()
        {
            if (_choiceEntry != null) _choiceEntry.Changed += onEntryChanged;
            if (_valueEntry != null) _valueEntry.Changed += onEntryChanged;
            if (_enableEntry != null) _enableEntry.Changed += onEntryChanged;
            _updateUI = false;
        }

        /// <summary>
        /// Works in three steps. The enable entry decides whether the combo box is enabled. The
        /// choice entry picks between its real options and a placeholder line. The value entry sets
        /// the toggle state. animation is false for the first draw from updateControl and true for
        /// redraws caused by entry changes.
        /// </summary>
        private void updateUI(bool animation = true)
        {
            if (_enableEntry != null)
            {
                _optionsBox.IsEnabled = _enableEntry.asBoolean;
                _enableButton.enableInvoked();

                if (_enableEntry.asBoolean)
                {
                    var enabled = Tr.t["enabled"];
                    _enableButton.activateInvoked($"{_titleLabel.Content} {enabled}.", animation);
                }
                else
                {
                    var disabled = Tr.t["disabled"];
                    _enableButton.deactivateInvoked($"{_titleLabel.Content} {disabled}.", animation);
                }
            }
            else
            {
                _optionsBox.IsEnabled = true;
            }

            if (_choiceEntry != null)
            {
                if (_optionsBox.IsEnabled && _choiceEntry.options != null)
                {
                    _optionsBox.ItemsSource = _choiceEntry.options;
                    _optionsBox.ItemStringFormat = _formatString;
                    _optionsBox.SelectedItem = _choiceEntry.selection;
                    _optionsBox.FontStyle = FontStyles.Normal;

                    // An empty option list leaves the combo box disabled even when the enable
                    // entry allows it.
                    _optionsBox.IsEnabled = _optionsBox.IsEnabled && _choiceEntry.options.Count != 0;
                }
                else if (!_optionsBox.IsEnabled && _choiceEntry.options != null)
                {
                    _optionsBox.ItemsSource = _infoContent;
                    _optionsBox.ItemStringFormat = string.Empty;
                    _optionsBox.FontStyle = FontStyles.Italic;
                    _optionsBox.SelectedIndex = 0; // set to label that tells us that this Property is not editable
                }
                else
                {
                    // Here there is no option list at all. The box shows the "cannot configure"
                    // placeholder and the enable toggle is disabled too, because nothing could be
                    // chosen.
                    Assert.assert(_choiceEntry.options == null);
                    _optionsBox.ItemsSource = _infoContent;
                    _optionsBox.ItemStringFormat = string.Empty;
                    _optionsBox.FontStyle = FontStyles.Italic;
                    _optionsBox.SelectedIndex = 1; // set to custom label
                    _optionsBox.IsEnabled = false;

                    // we want to disable the enable button on choice-error
                    _enableButton.disableInvoked(_infoContent[1], true);
                }
            }

            if (_valueEntry != null)
            {
                _optionsButton.enableInvoked();
                if (_valueEntry.asBoolean)
                {
                    var enabled = Tr.t["enabled"];
                    _optionsButton.activateInvoked($"{_titleLabel.Content} {enabled}.", animation);
                }
                else
                {
                    var disabled = Tr.t["disabled"];
                    _optionsButton.deactivateInvoked($"{_titleLabel.Content} {disabled}.", animation);
                }
            }
        }

        /// <summary>
        /// A boolean entry gets the toggle button, and any other NumericEntry gets the text box.
        /// The format string is still translated and stored, but only the combo box uses it.
        /// </summary>
        public void updateControl(string title, string tooltip, string formatString, NumericEntry valueEntry)
        {
            Assert.assert(valueEntry != null);
            resetControl(title, tooltip);
            _valueEntry = valueEntry;
            _formatString = Tr.t[formatString];

            if (valueEntry.isBoolean)
            {
                // we are checking boolean values in the UI by toggling a button
                valuesPanel.Children.Add(_optionsButton);
            }
            else
            {
                // we are checking double values in the UI by entering values in a textBox
                valuesPanel.Children.Add(_valueBox);
            }

            updateUI(false);
            updateControlEnd();
        }

        public void updateControl(string title, string tooltip, string formatString, ListEntry choiceEntry)
        {
            Assert.assert(choiceEntry != null);
            resetControl(title, tooltip);
            _choiceEntry = choiceEntry;
            _formatString = Tr.t[formatString];

            // we are choosing from a list in Options using a combobox
            valuesPanel.Children.Add(_optionsBox);

            Tr.bind(_titleLabel, Label.ToolTipProperty, tooltip);
            Tr.bind(_optionsBox, ComboBox.ToolTipProperty, tooltip);

            updateUI(false);
            updateControlEnd();
        }

        /// <summary>
        /// Both the enable button and the combo box are added. The enable entry then decides in
        /// updateUI whether the list is usable or shows the disabled placeholder.
        /// </summary>
        public void updateControl(string title, string tooltip, string formatString,
            ListEntry choiceEntry, NumericEntry enableEntry)
        {
            Assert.assert(choiceEntry != null);
            Assert.assert(enableEntry != null);
            resetControl(title, tooltip);
            _choiceEntry = choiceEntry;
            _enableEntry = enableEntry;
            _formatString = Tr.t[formatString];

            // we are checking boolean values in the UI by toggling a button (_enableButton)
            // or by toggling the combobox to selection -1 (_optionsBox)
            valuesPanel.Children.Add(_enableButton);

            // we are choosing from a list in Properties using a combobox
            valuesPanel.Children.Add(_optionsBox);

            Tr.bind(_titleLabel, Label.ToolTipProperty, tooltip);
            Tr.bind(_optionsBox, ComboBox.ToolTipProperty, tooltip);

            updateUI(false);
            updateControlEnd();
        }

        /// <summary>
        /// Redrawing sets ItemsSource and SelectedItem, which raise SelectionChanged. The flag
        /// makes those events be ignored instead of saved into the entry that just changed.
        /// </summary>
        private void onEntryChanged(object entry, EventArgs a)
        {
            _updateUI = true;
            updateUI(true);
            _updateUI = false;
        }

        /// <summary>
        /// The selected item is stored as a string because the items come from the entry's own
        /// options.
        /// </summary>
        private void onOptionSelectionChanged(object combobox, RoutedEventArgs args)
        {
            if (!_updateUI)
                _choiceEntry.selection = (string)_optionsBox.SelectedItem;
        }

        private void onOptionClicked(object button, ToggleButtonUserControl.ToggleEventArgs args)
        {
            if (!_updateUI)
            {
                Assert.assert(_valueEntry != null && _valueEntry.isBoolean);
                // The value is flipped from the entry's current value instead of read from the
                // button. The entry's Changed event then redraws the button.
                _valueEntry.set(!_valueEntry.asBoolean);
            }
        }

        private void onEnableClicked(object button, ToggleButtonUserControl.ToggleEventArgs args)
        {
            if (!_updateUI)
            {
                Assert.assert(_enableEntry != null);
                _enableEntry.set(!_enableEntry.asBoolean);
            }
        }
    }
}
