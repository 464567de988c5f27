using core.project;

namespace core.presentation
{
    /// <summary>
    /// Records what a node shows while it is the current node of a run (the GUI's RunExperimentControl).
    /// </summary>
    public interface IExperimentRecorder
    {
        void startRecording(Node node);

        void stopRecording(Node node);
    }
}
