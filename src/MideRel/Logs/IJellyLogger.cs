namespace MideRel.Logs
{
    public interface IJellyLogger
    {
        bool IsEnabled { get; set; }

        void Log(string message, LogLevelType logLevel = LogLevelType.Log, params object[] args);
    }
}
