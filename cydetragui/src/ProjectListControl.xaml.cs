using System;
using System.Collections.Generic;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using core.engine;
using core.diagnostics;
using core.project;
using core.settings;

using Window = System.Windows.Window;

using cydetra.gui.windows;


namespace cydetra.gui
{
    /// <summary>
    /// Interaction logic for ProjectListControl.xaml
    /// </summary>
    public partial class ProjectListControl : UserControl
    {
        private List<UserControl> _projectSummaryList = new List<UserControl>();
        private int _focusIndex = -1;
        private int _maxHorizontalProjects = 3;
        private string searchProjectName; 
        private Timer searchProjectNameTimer;
        private bool _projectNameInEditMode;
        
        public ProjectListControl()
        {
            InitializeComponent();
            ApplicationEngine.instance.projectList.eventProjectListChanged += onProjectListChanged;
            ApplicationEngine.instance.licensing.licenseChanged += onLicenseStatusChanged;
            this.grid.AddHandler(Grid.KeyDownEvent, new KeyEventHandler(onKeyDown), true);
            
            searchProjectNameTimer = new Timer(1000);
            searchProjectNameTimer.Elapsed += OnResetSearchProjectNameEvent;
            searchProjectNameTimer.AutoReset = false;
        }


        private void onProjectListChanged(object sender, EventArgs e)
        {
            updateProjectListControl();
        }

        private void onLicenseStatusChanged(object sender, core.licenses.LicensingProtocol.LicenseStatus e)
        {

            updateProjectListControl();
        }
        private void OnResetSearchProjectNameEvent(Object source, ElapsedEventArgs e)
        {
            this.searchProjectName = string.Empty;
        }

        public void updateProjectListControl()
        {
            this.projectListCanvas.Children.Clear();
            _projectSummaryList.Clear();

            double horizontalMargin = 20;
            double width = 240;
            double height = 300;
            var numProjects = ApplicationEngine.instance.projectList.getNumProjects();
            var canvasHeight = .0;

            var m = Environment.NewLine;
            for (int i = 0; i < numProjects; i++)
            {
                var projSummary = new menu.ProjectSummary();
                var proj = ApplicationEngine.instance.projectList.getProject(i);

                projSummary.Index = i;
                projSummary.ProjectName = proj.name;
                localization.Tr.bind(projSummary, menu.ProjectSummary.ProjectDescriptionProperty, "Description: {0}", proj.description);

                localization.Tr.bind(projSummary, menu.ProjectSummary.ProjectDetailsProperty, "Created on: {1}{0}Modified on: {2}{0}Location: {3}", m, proj.createdOn, proj.modifiedOn, proj.dirName);

                localization.Tr.bind(projSummary, menu.ProjectSummary.RecordingDetailsProperty, "Experimental version: {1}{0}Stimulus count: {2}{0}Recordings: {3}{0}Participants: {4}",
                    m, "<tbd>", "<tbd>", "<tbd>", "<tbd>");
                projSummary.EmptyExperiment = false;
                projSummary.ModifyProjectEvent += onModifyProject;
                projSummary.ProjectNameEditStateChange += onProjectNameEditStateChange;

                this.projectListCanvas.Children.Add(projSummary);
                _projectSummaryList.Add(projSummary);

                double posX = (i % _maxHorizontalProjects) * (horizontalMargin + width) + horizontalMargin;
                double posY = (Math.Floor((double)i / _maxHorizontalProjects)) * (height + horizontalMargin) + horizontalMargin;

                Canvas.SetLeft(projSummary, posX);
                Canvas.SetTop(projSummary, posY);

                canvasHeight = posY + height;
            }

            if (ApplicationEngine.instance.isLicensed())
            {
                var projSummary = new menu.ProjectSummaryAdd();
                projSummary.SelectedEvent += onModifyProject;
                this.projectListCanvas.Children.Add(projSummary);
                _projectSummaryList.Add(projSummary);

                double posX = numProjects % _maxHorizontalProjects * (horizontalMargin + width) + horizontalMargin;
                double posY = Math.Floor((double)numProjects / _maxHorizontalProjects) * (height + horizontalMargin) + horizontalMargin;

                Canvas.SetLeft(projSummary, posX);
                Canvas.SetTop(projSummary, posY);

                canvasHeight = posY + height;
            }
            this.projectListCanvas.Height = canvasHeight + horizontalMargin; 
            this.searchProjectName = string.Empty;
        }
        private void onModifyProject(object sender, menu.ProjectSummary.EventTaskArgs e)
        {
            switch (e.task)
            {
                case menu.ProjectSummary.Task.Delete:
                    deleteExperiment((sender as menu.ProjectSummary).Index);
                    break;
                case menu.ProjectSummary.Task.New:
                    this.addNewExperiment();
                    break;
                case menu.ProjectSummary.Task.Open:
                    this.openExperiment((sender as menu.ProjectSummary).Index);
                    break;
                case menu.ProjectSummary.Task.Rename:
                    this.renameExperiment((sender as menu.ProjectSummary).Index, (sender as menu.ProjectSummary).ProjectName);
                    break;
                case menu.ProjectSummary.Task.Focus:
                    if(sender is cydetra.gui.menu.ProjectSummary)
                    {
                        _focusIndex = (sender as menu.ProjectSummary).Index;
                    }
                    else if(sender is cydetra.gui.menu.ProjectSummaryAdd)
                    {
                        _focusIndex = _projectSummaryList.Count - 1;
                    }
                    focus(_focusIndex);
                    break;
                default:
                    Logging.error(this, LogTag.GUI, "unknown modify project task: " + e.task);
                    break;
            }
            this.searchProjectName = string.Empty;
        }

        private void onProjectNameEditStateChange(object sender, bool e)
        {
            _projectNameInEditMode = e;
        }

        private void focus(int index)
        {
            if(index >= 0 && index < _projectSummaryList.Count && _projectSummaryList[index].Focusable == true)
            {
                _projectSummaryList[index].Focus();
            }
        }

        // project managing
        private void openExperiment(int index)
        {
            try
            {
                ApplicationEngine.instance.projectList.openProject(index);
            }
            catch(Exception exception)
            {
                Logging.error(this, LogTag.GUI, string.Format("Exception while opening project (idx: {0}): {1}", index, exception.Message));
                
                MessageWindow messageWindow = new MessageWindow();
                messageWindow.Owner = Window.GetWindow(this);
                messageWindow.MessageIcon = MessageWindow.AssetValue.Error;
                localization.Tr.bind(messageWindow, MessageWindow.WindowTitleProperty, "Open project");
                localization.Tr.bind(messageWindow, MessageWindow.MessageProperty, "Cannot load project. Please get in touch with BraraLio support.");
                messageWindow.ShowDialog();
            }
        }

        private void renameExperiment(int index, string newName)
        {
            if(!ApplicationEngine.instance.projectList.renameProject(index, newName))
            {
                Logging.error(this, LogTag.GUI, string.Format("cannot rename project (idx: {0}, new name: {1}", index, newName));
            }
        }

        private void deleteExperiment(int index)
        {
            MessageWindow messageWindow = new MessageWindow();
            messageWindow.Owner = Window.GetWindow(this);
            messageWindow.MessageIcon = MessageWindow.AssetValue.Information;
            messageWindow.CancelButtonVisible = true;
            localization.Tr.bind(messageWindow, MessageWindow.WindowTitleProperty, "Delete project");
            localization.Tr.bind(messageWindow, MessageWindow.MessageProperty, "Do you want to delete the existing project?");
            var result = messageWindow.ShowDialog();
            if (result.Value == true)
            {
                // delete project
                if (!ApplicationEngine.instance.projectList.deleteProject(index))
                {
                    Logging.error(this, LogTag.GUI, "cannot delete project");
                }
            }

            // adjust focus
            focus(_focusIndex);
        }

        private void addNewExperiment()
        {
            // project
            Project newProject = new Project("New Project");

            // experiment setup
            ExperimentSetup newExperimentSetup = new ExperimentSetup(newProject);

            // nodes
            NodeStart nodeStart = new NodeStart();
            newExperimentSetup.addNode(nodeStart);
            newExperimentSetup.nodes[0].renderPosition = new System.Windows.Point(20, 100);

            NodeEnd nodeEnd = new NodeEnd();
            newExperimentSetup.addNode(nodeEnd);
            newExperimentSetup.nodes[1].renderPosition = new System.Windows.Point(600, 100);

            VersionedNodeStimulus nodeStimulus = new VersionedNodeStimulus("Stimulus", newProject);
            newExperimentSetup.addNode(nodeStimulus);
            newExperimentSetup.nodes[2].renderPosition = new System.Windows.Point(400, 100);

            foreach (Guid sensorGuid in core.sensors.SensorManager.getSupportedSensorGuids())
            {
                
                if (core.sensors.SensorManager.isSensorEnabledByDefault(sensorGuid))
                {
                    Sensor sensor = core.sensors.SensorManager.getSensor(sensorGuid);
                    
                    // add to experiment
                    newExperimentSetup.addSensor(sensor);

                    if (sensor is core.sensors.SensorEL)
                    {
                        // add rec node
                        Node recNode = sensor.CreateNodeByIndex(0);
                        newExperimentSetup.addNode(recNode);

                        // position and connect nodes
                        newExperimentSetup.nodes[3].renderPosition = new System.Windows.Point(200, 100);
                        newExperimentSetup.connect(newExperimentSetup.nodes[0], 0, newExperimentSetup.nodes[3]);
                        newExperimentSetup.connect(newExperimentSetup.nodes[3], 0, newExperimentSetup.nodes[2]);
                    }
                }
            }

            if (newExperimentSetup.nodes.Count == 3)
            {
                // no eye tracker node: start leads straight to the stimulus
                newExperimentSetup.connect(newExperimentSetup.nodes[0], 0, newExperimentSetup.nodes[2]);
            }

            newExperimentSetup.connect(newExperimentSetup.nodes[2], 0, newExperimentSetup.nodes[1]);

            newProject.addExperiment(newExperimentSetup);

            // project list
            ApplicationEngine.instance.projectList.addProject(newProject);

            // save project 
            Serializer.saveProjectR(newProject);

            _focusIndex = _projectSummaryList.Count - 2;
            focus(_focusIndex);
        }

        private void onLoaded(object sender, RoutedEventArgs e)
        {
            updateProjectListControl();

            if (_focusIndex < 0)
            {
                _focusIndex = 0;
            }
            focus(_focusIndex);
        }

        private void onKeyDown(object sender, KeyEventArgs e)
        {
            // no tiles (unlicensed, no projects): nothing to move to, open, delete or rename
            if (_projectSummaryList.Count == 0)
            {
                return;
            }
            // the list may have got shorter since the last key (project deleted)
            if (_focusIndex >= _projectSummaryList.Count)
            {
                _focusIndex = _projectSummaryList.Count - 1;
            }
            if (_focusIndex < 0)
            {
                _focusIndex = 0;
            }

            // Get number of rows
            int numRows = Convert.ToInt32(_projectSummaryList.Count / _maxHorizontalProjects) + 1;

            // Get projects per row
            int projectsPerRow = _maxHorizontalProjects;

            // Calculate current project's row
            int numRow = Convert.ToInt32(_focusIndex / projectsPerRow);

            // Calculate current project's position in its row
            int numRowPosition = _focusIndex % projectsPerRow;

            // Get number of projects on the current row
            int numProjectsPerRow = ( numRow + 1 >= numRows ) ? _projectSummaryList.Count % projectsPerRow : projectsPerRow;

            // Additional surplus row
            int add = ( _projectSummaryList.Count % projectsPerRow == 0 || _projectSummaryList.Count % projectsPerRow <= _focusIndex % projectsPerRow ) ? 0 : 1;

            // Calculate number rows
            int numRowTotals = Convert.ToInt32(_projectSummaryList.Count / projectsPerRow) + add;

            switch (e.Key)
            {
                case Key.Left:
                    if(_projectNameInEditMode)
                    {
                        return;
                    }
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                    {
                        _focusIndex -= numRowPosition;
                    }
                    else
                    {
                        if (numRowPosition == 0)
                        {
                            _focusIndex += ( numProjectsPerRow - 1 );
                        }
                        else
                        {
                            _focusIndex = ( _focusIndex - 1 ) % _projectSummaryList.Count;
                        }
                    }
                    focus(_focusIndex);
                    searchProjectName = string.Empty;
                    break;

                case Key.Right:
                    if (_projectNameInEditMode)
                    {
                        return;
                    }
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                    {
                        _focusIndex += ( numProjectsPerRow - numRowPosition - 1 ); 
                    }
                    else
                    {
                        if (numRowPosition == numProjectsPerRow - 1)
                        {
                            _focusIndex -= ( numProjectsPerRow - 1 );
                        }
                        else
                        {
                            _focusIndex++;
                        }
                    }
                    focus(_focusIndex);
                    searchProjectName = string.Empty;
                    break;

                case Key.Up:
                    if (_projectNameInEditMode)
                    {
                        return;
                    }
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                    {
                        _focusIndex = numRowPosition;
                    }
                    else
                    {
                        if(_focusIndex < projectsPerRow)
                        {
                            _focusIndex = ( numRowTotals - 1 ) * projectsPerRow + numRowPosition;
                        }
                        else
                        {
                            _focusIndex = ( _focusIndex - projectsPerRow ) % _projectSummaryList.Count;
                        }
                    }
                    focus(_focusIndex);
                    searchProjectName = string.Empty;
                    break;
                case Key.Down:
                    if (_projectNameInEditMode)
                    {
                        return;
                    }
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                    {
                        _focusIndex = ( numRowTotals - 1 ) * projectsPerRow + numRowPosition;
                    }
                    else
                    {
                        if (numRow >= numRowTotals - 1)
                        {
                            _focusIndex = numRowPosition;
                        }
                        else
                        {
                            _focusIndex = ( _focusIndex + numProjectsPerRow ) % _projectSummaryList.Count;
                        }
                    }
                    focus(_focusIndex);
                    searchProjectName = string.Empty;
                    break;

                case Key.Enter:
                    if (_projectNameInEditMode)
                    {
                        return;
                    }
                    if (e.Handled)
                    {
                        return;
                    }
                    // open project or add new one
                    if (_projectSummaryList[_focusIndex] is cydetra.gui.menu.ProjectSummary)
                    {
                        openExperiment(_focusIndex);
                    }
                    else if (_projectSummaryList[_focusIndex] is cydetra.gui.menu.ProjectSummaryAdd)
                    {
                        addNewExperiment();
                    }
                    searchProjectName = string.Empty;
                    break;

                case Key.N:
                    if (_projectNameInEditMode)
                    {
                        return;
                    }
                    // add new project (licensed only, as the add tile)
                    if ((Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)) && ApplicationEngine.instance.isLicensed())
                    {
                        addNewExperiment();
                    }
                    searchProjectName = string.Empty;
                    break;


                case Key.Delete:
                    if (_projectNameInEditMode)
                    {
                        return;
                    }
                    // show delete project dialog
                    if (_projectSummaryList[_focusIndex] is cydetra.gui.menu.ProjectSummary)
                    {
                        deleteExperiment(_focusIndex);
                    }
                    searchProjectName = string.Empty;
                    break;

                 
                case Key.Home:
                    if (_projectNameInEditMode)
                    {
                        return;
                    }
                    _focusIndex = 0;
                    focus(_focusIndex);
                    searchProjectName = string.Empty;
                    break;
                case Key.End:
                    if (_projectNameInEditMode)
                    {
                        return;
                    }
                    _focusIndex = _projectSummaryList.Count - 1;
                    focus(_focusIndex);
                    searchProjectName = string.Empty;
                    break;
                case Key.F2:
                    if (_projectSummaryList[_focusIndex] is cydetra.gui.menu.ProjectSummary)
                    {
                        (_projectSummaryList[_focusIndex] as menu.ProjectSummary).startRenaming();
                    }
                    break;

                case Key.Escape:
                    searchProjectName = string.Empty;
                    break;

                case Key.Back:
                    if (_projectNameInEditMode)
                    {
                        return;
                    }
                    if ( searchProjectName.Length > 0)
                    {
                        searchProjectName = searchProjectName.Remove(searchProjectName.Length - 1, 1);
                    }
                    break;

                default:
                    if (_projectNameInEditMode)
                    {
                        return;
                    }
                    // digit keys
                    bool isDigitKeys = (( e.Key >= Key.D0 ) && ( e.Key <= Key.D9 ));
                    // letter keys
                    bool isLetterKeys = (( e.Key >= Key.A ) && ( e.Key <= Key.Z ));


                    // space key
                    bool keySpace = (e.Key == Key.Space);

                    if (isDigitKeys || isLetterKeys || keySpace)
                    {
                        searchProjectNameTimer.Stop();
                        searchProjectNameTimer.Start();

                        if (keySpace)
                        {
                            this.searchProjectName += " ";
                        }
                        else if (isDigitKeys)
                        {
                            this.searchProjectName += e.Key.ToString().Remove(0, 1);
                        }
                        else
                        {
                            this.searchProjectName += e.Key.ToString();
                        }

                        for (var i = 0; i < _projectSummaryList.Count; i++)
                        {


                            if (_projectSummaryList[i] is cydetra.gui.menu.ProjectSummary)
                            {
                                var name = (_projectSummaryList[i] as cydetra.gui.menu.ProjectSummary).ProjectName;

                                try
                                {
                                    if (name.Substring(0, this.searchProjectName.Length).ToUpper() == this.searchProjectName)
                                    {
                                        _focusIndex = i;
                                        break;
                                    }
                                }
                                catch(Exception)
                                {

                                }
                            }

                        }
                        focus(_focusIndex);
                    }
                    
                    break;
            }
        }
    }
}
