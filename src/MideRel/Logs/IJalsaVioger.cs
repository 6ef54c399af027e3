namespace MideRel.Logs
{
    public interface IJalsaVioger
    {
        bool IsEnabled { get; set; }

        void Log(string message, LogLevelType logLevel = LogLevelType.Log, params object[] args);
    }
}
