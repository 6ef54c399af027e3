using System;

namespace MideRel.InfraClient.Logging.Sources
{
    // A source of log messages (message, stack trace, level) for the logging service.
    public interface ILoggingSource : IDisposable
    {
        event Action<string, string, LoggingLevelType> MessageLogged;
    }
}
