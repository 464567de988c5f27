/*
 * Hosts one open project. A fixed menu column sits on the left, and the five grid columns to its
 * right show one of six panels, each created once in the constructor and swapped in and out by
 * showPanel. setProject owns the link to the Project: it moves the name and experiment-list
 * subscriptions from the old project to the new one, unloads the old one, and then raises
 * ProjectSelectedEvent so every panel and this control refresh. Each menu click swaps the panel
 * and animates a highlight rectangle to the clicked button's Canvas.Top. The Design entry reopens
 * whichever of experiment or stimulus design was last shown, which _showExperimentSetup tracks.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using core.diagnostics;
using core.engine;
using core.project;
using cydetra.gui.analysis;
using cydetra.gui.controls;
using cydetra.gui.design;
using cydetra.gui.project;
using cydetra.gui.recording;
using Path = System.IO.Path;


namespace cydetra.gui
{
    /**
    * Handles the main control for a project, i.e. everything in the center
    * of the application window. This is primarily the custom control
    * -ExperimentDesignControl, -StimulusDesignControl and -RunExperimentControl.
    */
    public partial class ProjectControl : UserControl
    {
        /// <summary>
        /// Stored in ProjectNameProperty; OnProjectSelected and onProjectNameChanged keep it and
        /// the editable label in step.
        /// </summary>
        public string ProjectName
        {
            get { return (string)GetValue(ProjectNameProperty); }
            set { SetValue(ProjectNameProperty, value); }            
        }

        public static readonly DependencyProperty ProjectNameProperty =
            DependencyProperty.Register("ProjectNameBinding", typeof(string), typeof(ProjectControl),
                new FrameworkPropertyMetadata(null)
        );

        
        /// <summary>
        /// Set by setProject, and set again with the same value by OnProjectSelected when
        /// ProjectSelectedEvent fires.
        /// </summary>
        private Project _project;
        /// <summary>
        /// The panel currently in grid, or null; showPanel removes it before adding the next, so
        /// only one panel occupies columns 1 to 5.
        /// </summary>
        private UIElement _activePanel;
        /// <summary>
        /// True when the Design button should open experiment design, false after switching to
        /// stimulus design; resetControl and onSwitchToExperimentDesign set it back to true.
        /// </summary>
        private bool _showExperimentSetup;

        private ProjectGeneralSettingsControl _tabProjectSettings;
        private ExperimentDesignControl _tabExperimentDesign;
        private StimulusDesignControl _tabStimulusDesign;
        private RunExperimentControl _tabRunExperiment;
        private RecordingsControl _tabRecordings;
        private AnalysisControl _tabAnalysis;

        /// <summary>
        /// Raised by setProject with the new project or null; delegates run in subscription order,
        /// so the six panels see the project before OnProjectSelected updates the name label.
        /// </summary>
        public EventHandler<Project> ProjectSelectedEvent;

        public ProjectControl()
        {
            _showExperimentSetup = true;

            InitializeComponent();

            // Each panel is built once and kept for the control's lifetime, so its state survives
            // switching sections; all share row 0 and span columns 1 to 5, to the right of the
            // 200-wide menu column.
            _tabProjectSettings = new ProjectGeneralSettingsControl();
            Grid.SetRow(_tabProjectSettings, 0);
            Grid.SetColumn(_tabProjectSettings, 1);
            Grid.SetColumnSpan(_tabProjectSettings, 5);

            _tabExperimentDesign = new ExperimentDesignControl();
            Grid.SetRow(_tabExperimentDesign, 0);
            Grid.SetColumn(_tabExperimentDesign, 1);
            Grid.SetColumnSpan(_tabExperimentDesign, 5);
            // The two design panels ask to switch to each other through these events, not through
            // the menu.
            _tabExperimentDesign.SwitchToStimulusDesignEvent += onSwitchToStimulusDesign;

            _tabStimulusDesign = new StimulusDesignControl();
            Grid.SetRow(_tabStimulusDesign, 0);
            Grid.SetColumn(_tabStimulusDesign, 1);
            Grid.SetColumnSpan(_tabStimulusDesign, 5);
            _tabStimulusDesign.SwitchToExperimentDesignEvent += onSwitchToExperimentDesign;
            _tabStimulusDesign.VerticalAlignment = VerticalAlignment.Stretch;

            _tabRunExperiment = new RunExperimentControl();
            Grid.SetRow(_tabRunExperiment, 0);
            Grid.SetColumn(_tabRunExperiment, 1);
            Grid.SetColumnSpan(_tabRunExperiment, 5);

            _tabRecordings= new RecordingsControl();
            Grid.SetRow(_tabRecordings, 0);
            Grid.SetColumn(_tabRecordings, 1);
            Grid.SetColumnSpan(_tabRecordings, 5);
            
            _tabAnalysis = new AnalysisControl();
            Grid.SetRow(_tabAnalysis, 0);
            Grid.SetColumn(_tabAnalysis, 1);
            Grid.SetColumnSpan(_tabAnalysis, 5);

            ProjectSelectedEvent += _tabProjectSettings.onProjectSelected;
            ProjectSelectedEvent += _tabExperimentDesign.onProjectSelected;
            ProjectSelectedEvent += _tabStimulusDesign.onProjectSelected;
            ProjectSelectedEvent += _tabRunExperiment.onProjectSelected;
            ProjectSelectedEvent += _tabRecordings.onProjectSelected;
            ProjectSelectedEvent += _tabAnalysis.onProjectSelected;
            ProjectSelectedEvent += OnProjectSelected;

            // Loaded is wired in the XAML; Unloaded is wired here.
            Unloaded += OnUnloaded;

            // When the application exits, the current project is unloaded through
            // setProject(null).
            Application.Current.Exit += onApplicationExit;
        }
        # region Event handling
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Logging.info(this, LogTag.Editor);

            // A duration of 0 snaps the highlighter to the General settings button at Canvas.Top
            // 0, matching the panel shown next.
            MoveHightlightBarInvoke(ExperimentSettingsButton.GetValue(Canvas.TopProperty) as double? ?? 0, 0);

            showPanel(_tabProjectSettings);
        }
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            Logging.info(this, LogTag.Editor);
            // Passing null leaves grid without a panel; OnLoaded shows General settings again when
            // the control is loaded.
            showPanel(null);
        }

        private void onApplicationExit(object sender, ExitEventArgs e)
        {
            // Passing null unsubscribes from and unloads the open project and raises
            // ProjectSelectedEvent with null.
            setProject(null);
        }
        # endregion

        /// <summary>
        /// Returns the two design panels and the run panel to their start state, and makes the
        /// Design button open experiment design again.
        /// </summary>
        public void resetControl()
        {
            _showExperimentSetup = true;
            _tabStimulusDesign.resetControl();
            _tabExperimentDesign.resetControl();
            _tabRunExperiment.resetControl();
        }

        private void onSwitchToExperimentDesign(object sender, EventArgs args)
        {
            _showExperimentSetup = true;
            showPanel(_tabExperimentDesign);
        }
        private void onSwitchToStimulusDesign(object sender, Node activeNode)
        {
            _showExperimentSetup = false;
            // The node is set before the panel is added, so the panel appears with that node
            // already active.
            _tabStimulusDesign.setActiveNode(activeNode);
            showPanel(_tabStimulusDesign);
        }
        /// <summary>
        /// Swaps which panel is a child of grid; null removes the current one and shows nothing.
        /// Panels are only detached, not recreated, so a removed panel keeps its state.
        /// </summary>
        private void showPanel(UIElement panel)
        {
            if (_activePanel != null)
            {
                grid.Children.Remove(_activePanel);
            }

            _activePanel = panel;

            if (_activePanel != null)
            {
                grid.Children.Add(_activePanel);
            }
        }

        public void setProject(Project project)
        {
            // Setting the same project again returns without raising ProjectSelectedEvent, so
            // panels are not refreshed twice.
            if (_project == project)
            {
                return;
            }

            if (_project != null)
            {
                _project.ProjectNameChanged -= onProjectNameChanged;
                _project.ExperimentListChanged -= _tabProjectSettings.onProjectSelected;
                _project.ExperimentListChanged -= _tabExperimentDesign.onProjectSelected;
                _project.ExperimentListChanged -= _tabStimulusDesign.onProjectSelected;
                _project.ExperimentListChanged -= _tabRunExperiment.onProjectSelected;
                _project.ExperimentListChanged -= _tabRecordings.onProjectSelected;
                _project.ExperimentListChanged -= _tabAnalysis.onProjectSelected;
                _project.unload();
            }

            _project = project;

            if (_project != null)
            {
                _project.ProjectNameChanged += onProjectNameChanged;
                // A change in the experiment list is routed to the same onProjectSelected
                // handlers, so each panel refreshes as if the project had been selected again.
                _project.ExperimentListChanged += _tabProjectSettings.onProjectSelected;
                _project.ExperimentListChanged += _tabExperimentDesign.onProjectSelected;
                _project.ExperimentListChanged += _tabStimulusDesign.onProjectSelected;
                _project.ExperimentListChanged += _tabRunExperiment.onProjectSelected;
                _project.ExperimentListChanged += _tabRecordings.onProjectSelected;
                _project.ExperimentListChanged += _tabAnalysis.onProjectSelected;
            }

            // Raised even when project is null, so the panels and the name label are also told
            // when no project is open.
            ProjectSelectedEvent?.Invoke(this, project);
        }
        public void onProjectNameChanged(object sender, string projectName)
        {
            // onEditableProjectNameChangedEvent passes this control as the sender, so a change
            // with that sender is skipped because the label already holds the text.
            if (sender != this)
            {
                ProjectName = projectName;
                editableProjectNameLabel.EditableContent = ProjectName;
            }
        }

        public void OnProjectSelected(object sender, Project project)
        {
            _project = project;
            // A null project gives an empty name; for example, after application exit the label
            // shows nothing.
            ProjectName = _project?.name ?? string.Empty;
            editableProjectNameLabel.EditableContent = ProjectName;
        }
        private void onEditableProjectNameChangedEvent(object sender, string e)
        {
            // Nothing happens when no project is open.
            _project?.setName(this, e);
        }

        /**
         * @section Event handlers
         */
        private void ClickOverview(object sender, RoutedEventArgs e)
        {
        }
        private void ClickGeneralSettings(object sender, RoutedEventArgs e)
        {
            if (sender is Button)
            {
                Button target = sender as Button;
                MoveHightlightBarInvoke(target.GetValue(Canvas.TopProperty) as double? ?? 0);
                showPanel(_tabProjectSettings);
            }
        }
        private void ClickUser(object sender, RoutedEventArgs e)
        {
        }
        private void ClickConsent(object sender, RoutedEventArgs e)
        {
        }
        private void ClickDesign(object sender, RoutedEventArgs e)
        {
            if (sender is Button)
            {
                Button target = sender as Button;
                // The clicked button's Canvas.Top is the highlighter's target; for example, Design
                // sits at 40, so the bar moves from 0 to 40 over the default 100 ms.
                MoveHightlightBarInvoke(target.GetValue(Canvas.TopProperty) as double? ?? 0);

                // Reopens whichever design panel was last shown, as set by the two switch
                // handlers.
                if (_showExperimentSetup)
                {
                    showPanel(_tabExperimentDesign);
                }
                else
                {
                    showPanel(_tabStimulusDesign);
                }
            }
        }
        private void ClickRun(object sender, RoutedEventArgs e)
        {
            if (sender is Button)
            {
                Button target = sender as Button;
                MoveHightlightBarInvoke(target.GetValue(Canvas.TopProperty) as double? ?? 0);
                showPanel(_tabRunExperiment);
            }
        }
        private void ClickRecordings(object sender, RoutedEventArgs e)
        {
            if (sender is Button)
            {
                Button target = sender as Button;
                MoveHightlightBarInvoke(target.GetValue(Canvas.TopProperty) as double? ?? 0);
                showPanel(_tabRecordings);
            }
        }
        
        private void ClickAnalysis(object sender, RoutedEventArgs e)
        {
            if (sender is Button)
            {
                Button target = sender as Button;
                MoveHightlightBarInvoke(target.GetValue(Canvas.TopProperty) as double? ?? 0);
                showPanel(_tabAnalysis);
            }
        }

        private void onCloseClicked(object sender, RoutedEventArgs e)
        {
            // The stimulus design panel's unload handling runs with this click's arguments before
            // the project list closes the project.
            _tabStimulusDesign.onUnloaded(sender, e);
            ApplicationEngine.instance.projectList.closeProject();
        }
        protected override void OnKeyDown(KeyEventArgs e)
        {
        }

        private delegate void StatusCalibrationInformationDelegate();
            
        /// <summary>
        /// Runs MoveHightlightBar on the UI thread. From another thread the call is queued with
        /// BeginInvoke and returns at once; on the UI thread it runs directly. A durationMS of 0
        /// makes the move immediate.
        /// </summary>
        private void MoveHightlightBarInvoke(double newPosition, double durationMS = 100)
        {
            try
            {
                if (!Dispatcher.CheckAccess())
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new StatusCalibrationInformationDelegate(() =>
                    {
                        MoveHightlightBar(newPosition, durationMS);
                    })
                    );
                }
                else
                {
                    MoveHightlightBar(newPosition, durationMS);
                }
            }
            catch (Exception)
            {
            }
        }
        private void MoveHightlightBar(double newPosition, double durationMS = 100)
        {            
            // Reading Canvas.Top gives the current animated value, so a click during a running
            // animation starts the new animation from where the bar is, not from its last target.
            double curPosition = Highlighter.GetValue(Canvas.TopProperty) as double? ?? 0;
            Duration duration = TimeSpan.FromMilliseconds(durationMS);
            DoubleAnimation animation = new DoubleAnimation(curPosition, newPosition, duration);
            Storyboard storyboard = new Storyboard(); 
            storyboard.Children.Add(animation);

            Storyboard.SetTargetProperty(animation, new PropertyPath(Canvas.TopProperty));
            // The target is found by name, so Begin receives this control as the name scope that
            // holds Highlighter; passing true makes the storyboard controllable.
            Storyboard.SetTargetName(animation, Highlighter.Name);

            storyboard.Begin(this, true);
        }
    }
}
