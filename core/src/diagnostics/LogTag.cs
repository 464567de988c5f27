namespace core.diagnostics
{
    /// <summary>
    /// Category of a log message. The debug window's names (SENSOR, EXCEPTION, EXECUTION, DEBUG)
    /// share the value of the names the loggers use for the same thing.
    /// </summary>
    public enum LogTag
    {
        General,
        Sensor,
        GUI,
        Gui,
        gui,
        Exception,
        Execution,
        INIT_ERROR,
        INFO,
        Error,
        UI,
        design,
        lifecycle,
        LIFECYCLE,
        GUIE,
        Editor,
        CONFIG,
        braraLio,
        Project,
        PI,
        FS,
        Debug1,
        EXPERIMENT_DESIGN,
        STIMULUS_DESIGN,
        CONTROL_ORDER,

        SENSOR = Sensor,
        EXCEPTION = Exception,
        EXECUTION = Execution,
        DEBUG = Debug1,
    }
}
