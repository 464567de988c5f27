using System.Windows.Threading;
using core.project;

namespace core.presentation
{
    /// <summary>
    /// The screen an experiment is shown on while it runs (the GUI's PresentationWindow).
    /// </summary>
    public interface IPresentation
    {
        Dispatcher dispatcher { get; }

        void initialize(ExperimentSetup experiment);

        void showNode(Node node);

        void end();
    }
}
