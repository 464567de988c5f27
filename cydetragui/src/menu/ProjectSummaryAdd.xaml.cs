/*
 * The last tile of the project list, shown only when the software is licensed: a click asks
 * ProjectListControl for a new project. Enter on the focused tile is handled by the list itself.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace cydetra.gui.menu
{
    public partial class ProjectSummaryAdd : UserControl
    {
        public event EventHandler<ProjectSummary.EventTaskArgs> SelectedEvent;

        public ProjectSummaryAdd()
        {
            InitializeComponent();
        }

        private void onMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SelectedEvent?.Invoke(this, new ProjectSummary.EventTaskArgs { task = ProjectSummary.Task.New });
        }
    }
}
