/*
 * Edits the selected project's general settings through dependency properties that the XAML binds
 * to. On load it copies name, description, location and version from the project, builds one
 * checkbox per supported sensor, and fills the key settings. Name edits are sent to the project on
 * every text change and again on unload, while the description is written only when its box loses
 * focus. Name changes made elsewhere come back through the project's name-changed event, and the
 * sender check skips this control's own changes. onProjectSelected must run before loading, since
 * OnLoaded reads the project without a null check.
 */
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.IO;
using cydetra.localization;
using cydetra.gui.misc;
using core.settings;
using core.project;
using core.sensors;
using core.diagnostics;
using core.util;

namespace cydetra.gui
{
    /// <summary>
    /// Interaction logic for ProjectGeneralSettingsControl.xaml
    /// </summary>
    public partial class ProjectGeneralSettingsControl : UserControl
    {
        /// <summary>
        /// Registered under the names the XAML binds to. Name and description bind two-way so
        /// typing updates them; location and version are display-only.
        /// </summary>
        private static readonly DependencyProperty ProjectNameProperty = DependencyProperty.Register("ProjectNameBinding", typeof(string), typeof(ProjectGeneralSettingsControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        private static readonly DependencyProperty ProjectDescriptionProperty = DependencyProperty.Register("ProjectDescriptionBinding", typeof(string), typeof(ProjectGeneralSettingsControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        private static readonly DependencyProperty ProjectLocationProperty = DependencyProperty.Register("ProjectLocationBinding", typeof(string), typeof(ProjectGeneralSettingsControl), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty ProjectVersionProperty = DependencyProperty.Register("ProjectVersionBinding", typeof(string), typeof(ProjectGeneralSettingsControl), new FrameworkPropertyMetadata(null));

        public string ProjectName { get => (string)GetValue(ProjectNameProperty); set => SetValue(ProjectNameProperty, value); }
        public string ProjectDescription { get => (string)GetValue(ProjectDescriptionProperty); set => SetValue(ProjectDescriptionProperty, value); }
        public string ProjectLocation { get => (string)GetValue(ProjectLocationProperty); set => SetValue(ProjectLocationProperty, value); }
        public string ProjectVersion { get => (string)GetValue(ProjectVersionProperty); set => SetValue(ProjectVersionProperty, value); }

        private Project _project;

        public ProjectGeneralSettingsControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Moves the name-changed subscription from the old project to the new one, so only the
        /// current project can update the name field.
        /// </summary>
        public void onProjectSelected(object sender, Project project)
        {
            Logging.info(this);

            if (_project != null)
            {
                _project.ProjectNameChanged -= onProjectNameChanged;
            }

            _project = project;

            if (_project != null)
            {
                _project.ProjectNameChanged += onProjectNameChanged;
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Logging.info(this);

            ProjectName = _project.name;
            ProjectDescription = _project.description;
            ProjectLocation = Path.Join(Serializer.PROJECT_PATH, _project.dirName);
            ProjectVersion = $"{_project.getLatestSetup().version}";

            dataSourcePanel.Children.Clear();

            // sensors
            foreach (var sensorGuid in SensorManager.getSupportedSensorGuids())
            {
                var sensorControl = new CheckBoxControl
                {
                    Text = SensorManager.getSensorName(sensorGuid),
                    IsChecked = _project.getLatestSetup().isUsingSensor(sensorGuid),
                };
                // The checkbox is matched back to its sensor by its displayed text, which is the
                // sensor name.
                sensorControl.CheckBoxChecked += OnCheckboxClicked;
                dataSourcePanel.Children.Add(sensorControl);
                // Sensors that cannot be deactivated are still listed with their current state but
                // cannot be toggled.
                sensorControl.IsEnabled = SensorManager.isDeactivatable(sensorGuid);
            }

            // check key settings
            var projSetting = GlobalSettings.getSetting(_project.guid);

            // verify key settings
            keySettings.updateControl(projSetting, "Continue Condition", "Abort Condition");
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            Logging.info(this);

            // Writes the name once more on unload, with this control as sender so
            // onProjectNameChanged ignores the echo.
            if (_project != null)
            {
                _project.setName(this, ProjectName);
            }
        }

        /// <summary>
        /// Adds or removes the sensor in the latest setup according to the new check state, finding
        /// the sensor by the checkbox text set in OnLoaded.
        /// </summary>
        private void OnCheckboxClicked(object sender, RoutedEventArgs e)
        {
            var setup = _project.getLatestSetup();

            if (sender is CheckBoxControl)
            {
                var control = sender as CheckBoxControl;

                if (control.IsChecked.Value)
                {
                    var sensor = SensorManager.getSensor(control.Text);
                    setup.addSensor(sensor);

                    sensor.GetNodeNames();
                }
                else
                {
                    setup.removeSensor(control.Text);
                    SensorManager.getSupportedSensorNames();
                }
            }
        }

        /// <summary>
        /// Selects the whole read-only value and marks the event handled, so the box does not go on
        /// to handle the double-click itself.
        /// </summary>
        private void onTextBoxDoubleClick(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox)
            {
                (sender as TextBox).SelectAll();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Opens Explorer on the project folder only when the folder exists; otherwise the click
        /// does nothing.
        /// </summary>
        private void onLocationExplorerOpenClick(object sender, RoutedEventArgs e)
        {
            var location = locationBox.Text;

            if (System.IO.Directory.Exists(ProjectLocation))
            {
                System.Diagnostics.Process.Start("explorer.exe", ProjectLocation);
            }
        }

        /// <summary>
        /// Also runs when OnLoaded or onProjectNameChanged sets ProjectName, because that changes
        /// the box text.
        /// </summary>
        private void onProjectNameTextBoxChanged(object sender, TextChangedEventArgs e)
        {
            if (sender == nameBox)
            {
                Assert.assert(_project != null);
                _project.setName(this, ProjectName);
            }
        }

        /// <summary>
        /// Skips notifications this control caused, so setName and the text-changed handler do not
        /// keep triggering each other.
        /// </summary>
        private void onProjectNameChanged(object sender, string newProjectName)
        {
            if (sender != this)
            {
                Assert.assert(_project != null);
                ProjectName = newProjectName;
            }
        }

        /// <summary>
        /// The description is sent to the project only on focus loss, not on every change like the
        /// name.
        /// </summary>
        private void onProjectDescriptionTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            if (sender == projectDescriptionBox)
            {
                Assert.assert(_project != null);
                _project.setDescription(this, projectDescriptionBox.Text);
            }
        }
    }
}
