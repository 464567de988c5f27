using System.Windows;
using System.Windows.Controls;
using core.engine;
using core.project;


namespace cydetra.gui
{
    /// <summary>
    /// Interaction logic for ProjectPage.xaml
    /// </summary>
    public partial class ProjectPage : UserControl
    {
        ProjectListControl m_tabProjectList;
        ProjectControl m_tabProject;

        public ProjectPage()
        {
            InitializeComponent();
            m_tabProject = new ProjectControl();
            m_tabProjectList = new ProjectListControl();
            this.Content = m_tabProjectList;

            ApplicationEngine.instance.projectList.eventSelectedProjectChanged += onCurrentProjectChanged;
        }


        private void onCurrentProjectChanged(object sender, System.EventArgs e)
        {
            var currProj = ApplicationEngine.instance.projectList.getCurrentProjectInd();
            if (currProj < 0)
            {
                m_tabProject.resetControl();
                m_tabProject.setProject(null);
                this.Content = m_tabProjectList;
            }
            else
            {

                m_tabProject.setProject(ApplicationEngine.instance.projectList.getProject(currProj));
                this.Content = m_tabProject;
            }
        }
    }
}
