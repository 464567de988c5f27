namespace core.diagnostics
{
    /// <summary>
    /// Severity of a log message, most severe first: a filter "level &lt;= Info" keeps errors and infos.
    /// </summary>
    public enum LogLevel
    {
        Error,
        Info,
        Debug,
    }
}
