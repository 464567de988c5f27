/*
 * Shows the editable settings for one selected node. update copies the node's name into a two-way
 * dependency property and rebuilds the sub-settings panel by choosing an updateImpl overload from
 * the node's runtime type. Each overload reads the node's settings by id from GlobalSettings and
 * fills the same key-settings control or options controls, which are reused on every update. Edits
 * in the name box are raised as NameChanged. Changes to the continue conditions in the key control
 * are reduced to the shortest parsed time and raised as TimerValueChanged.
 */
using core.project;
using core.sensors;
using core.settings;
using core.util;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace cydetra.gui.controls
{
    /// <summary>
    /// Interaction logic for NodeSettingControl.xaml
    /// </summary>
    public partial class NodeSettingControl : UserControl
    {
        /// <summary>
        /// It binds two-way by default, so a binding on it writes the name that update sets back to
        /// its source without an explicit Mode.
        /// </summary>
        static readonly DependencyProperty NodeNameProperty = DependencyProperty.Register(
            "NodeNameBinding", typeof(string), typeof(NodeSettingControl),
            new FrameworkPropertyMetadata(default(string), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// These are created once in the constructor and added to the panel again on every update,
        /// so each update has to clear the panel before adding them.
        /// </summary>
        private KeySettingControl _keySettings;
        private OptionsSettingControl _optionSettings1, _optionSettings2;

        public string nodeName { get { return (string)GetValue(NodeNameProperty); } set { SetValue(NodeNameProperty, value); } }

        public event EventHandler<string> NameChanged;
        public event EventHandler<TimeSpan?> TimerValueChanged;

        public NodeSettingControl()
        {
            InitializeComponent();
            _keySettings = new KeySettingControl();
            _keySettings.ContinueSelectionChanged += onContinueSelectionChanged;
            _optionSettings1 = new OptionsSettingControl();
            _optionSettings2 = new OptionsSettingControl();
        }

        public void update(Node node)
        {
            nodeName = node.name;
            // This clear has to come before the overloads add the reused controls back, because
            // WPF throws if a control that is still a child of the panel is added again.
            subSettingsPanel.Children.Clear();
            // The dynamic cast makes overload resolution happen at run time, so the most specific
            // updateImpl for the node's actual type runs. Any type without its own overload ends
            // in the Node overload, which fails an assertion.
            updateImpl((dynamic)node);
        }

        /// <summary>
        /// The name box is replaced only when its text differs from name, and the caret goes to the
        /// first differing character. For box "abc" and name "abXc", diff is 2 and the caret lands
        /// at 2. For box "abc" and name "abcd", diff is 3, the lengths differ, and the caret goes
        /// to the end (4). Equal strings leave the text and caret alone.
        /// </summary>
        public void updateNodeName(string name)
        {
            var idx = Math.Min(name.Length, nameBox.Text.Length);
            var diff = 0;
            // The loop has an empty body. diff ends as the length of the common prefix, capped at
            // the shorter string's length.
            for (diff = 0; diff < idx && name[diff] == nameBox.Text[diff]; diff++) ;

            if (diff < idx || name.Length != nameBox.Text.Length)
            {
                Assert.assert(diff <= nameBox.Text.Length);
                nameBox.Text = name;
                nameBox.CaretIndex = diff < idx ? diff : nameBox.Text.Length;
            }
        }

        private void updateImpl(Node node)
        {
            Assert.fail("case for NodeXYZ not implemented.");
        }

        private void updateImpl(VersionedNodeStimulus node)
        {
            // A versioned stimulus is shown through its latest version, and the dispatch repeats
            // on that version's type.
            updateImpl(node.latest);
        }

        private void updateImpl(NodeStimulus node)
        {
            var settings = GlobalSettings.getSetting(node.id);
            _keySettings.updateControl(settings, "Continue Condition", "Abort Condition");
            subSettingsPanel.Children.Add(_keySettings);
        }

        private void updateImpl(NodeRandomizer node)
        {
            var settings = GlobalSettings.getSetting(node.id);
            var opt = settings.@get<ListEntry>(NodeRandomizer.VARIABLE_ID_NUM_RANDOM);
            _optionSettings1.updateControl(Tx.t["Stimuli Shown"], Tx.t["Set number of stimuli to be shown in a presentation"],
                Tx.t["Show {0} of all stimuli"], opt);
            subSettingsPanel.Children.Add(_optionSettings1);
        }

        /// <summary>
        /// Calibration uses both options controls and adds them in this order. The first pairs the
        /// list of calibration methods with an enable entry. The second shows only the validation
        /// on/off entry, with an empty format string.
        /// </summary>
        private void updateImpl(NodeETCalibration node)
        {
            var settings = GlobalSettings.getSetting(node.id);
            var calOpt = settings.@get<ListEntry>(SensorEL.SETTING_ID_CALIBRATION);
            var calEnable = settings.@get<NumericEntry>(NodeETCalibration.SETTING_ID_CALIBRATION_ENABLED);
            _optionSettings1.updateControl(Tx.t["Calibration Methods"], Tx.t["Select a calibration method which will be used in this node during experiment execution"],
                Tx.t["{0} Point Calibration"], calOpt, calEnable);
            var valOpt = settings.@get<NumericEntry>(NodeETCalibration.SETTING_ID_VALIDATION_ENABLED);
            _optionSettings2.updateControl(Tx.t["Validation"], Tx.t["Enable or disable the validation process that is performed immediately after calibration"],
                string.Empty, valOpt);
            subSettingsPanel.Children.Add(_optionSettings1);
            subSettingsPanel.Children.Add(_optionSettings2);
        }

        private void onNameChanged(object sender, TextChangedEventArgs e)
        {
            NameChanged?.Invoke(this, nameBox.Text);
        }

        private void onContinueSelectionChanged(object sender, IReadOnlyList<string> conditions)
        {
            TimerValueChanged?.Invoke(this, parseMinTime(conditions));
        }

        /// <summary>
        /// Returns the smallest time among the conditions that parse and skips the rest. If
        /// conditions parse to 5 s and 2 s and a third does not parse, the result is 2 s. The
        /// result is null when the list is empty or nothing parses.
        /// </summary>
        private static TimeSpan? parseMinTime(IReadOnlyList<string> conditions)
        {
            TimeSpan? min = null;
            foreach (var cond in conditions)
            {
                // Because of short-circuiting, GetValueOrDefault runs only when min already holds
                // a value.
                if (ParseUtil.parseTime(cond, out TimeSpan time) && (min == null || time < min.GetValueOrDefault()))
                {
                    min = time;
                }
            }
            return min;
        }
    }
}
