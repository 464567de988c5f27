/*
 * One tile of the project list: the project name (renamed in place), its description and details,
 * and Open/Delete buttons. The tile only reports what the user asks for through ModifyProjectEvent;
 * ProjectListControl does the work, finding the project by Index.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace cydetra.gui.menu
{
    public partial class ProjectSummary : UserControl
    {
        public static readonly DependencyProperty ProjectDescriptionProperty =
            DependencyProperty.Register("ProjectDescription", typeof(string), typeof(ProjectSummary), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty ProjectDetailsProperty =
            DependencyProperty.Register("ProjectDetails", typeof(string), typeof(ProjectSummary), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty RecordingDetailsProperty =
            DependencyProperty.Register("RecordingDetails", typeof(string), typeof(ProjectSummary), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Position of the project in ApplicationEngine.instance.projectList.
        /// </summary>
        public int Index { get; set; }

        public string ProjectName
        {
            get => nameLabel.EditableContent;
            set => nameLabel.EditableContent = value;
        }

        /// <summary>
        /// A project without experiment has no recording details to show.
        /// </summary>
        public bool EmptyExperiment
        {
            set => recordingDetailsText.Visibility = value ? Visibility.Collapsed : Visibility.Visible;
        }

        public event EventHandler<EventTaskArgs> ModifyProjectEvent;
        /// <summary>
        /// True while the name is being edited, false when the edit ends.
        /// </summary>
        public event EventHandler<bool> ProjectNameEditStateChange;

        public ProjectSummary()
        {
            InitializeComponent();
        }

        public void startRenaming()
        {
            nameLabel.switchToRenaming();
        }

        private void raise(Task task)
        {
            ModifyProjectEvent?.Invoke(this, new EventTaskArgs { task = task });
        }

        private void onMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A double click on the name is taken by the label (rename) and does not get here.
            raise(e.ClickCount == 2 ? Task.Open : Task.Focus);
        }

        private void onOpenClicked(object sender, RoutedEventArgs e)
        {
            raise(Task.Open);
        }

        private void onDeleteClicked(object sender, RoutedEventArgs e)
        {
            raise(Task.Delete);
        }

        private void onNameContentChanged(object sender, string name)
        {
            raise(Task.Rename);
        }

        private void onNameEditStateChanged(object sender, bool editing)
        {
            ProjectNameEditStateChange?.Invoke(this, editing);
        }

        public class EventTaskArgs : EventArgs
        {
            public Task task;
        }

        public enum Task
        {
            Open,
            New,
            Delete,
            Rename,
            Focus
        }
    }
}
