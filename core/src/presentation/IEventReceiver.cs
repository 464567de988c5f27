namespace core.presentation
{
    /// <summary>
    /// Takes the events of a running experiment (keys, clicks, timeouts, node signals).
    /// </summary>
    public interface IEventReceiver
    {
        void pushEvents(params ExperimentEvent[] events);
    }
}
