namespace MideRel.InfraClient.Logging
{
    // Level of a message sent to the logging service, from the lowest; None is above all, so as a minimum it sends nothing.
    public enum LoggingLevelType
    {
        Debug,
        Warn,
        Error,
        Fatal,
        None
    }
}
