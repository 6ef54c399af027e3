namespace MideRel.Logs
{
    // Severity of a framework log line, from the chattiest to the gravest.
    public enum LogLevelType
    {
        Trace,
        Log,
        Warn,
        Error,
        Exception
    }
}
