namespace MideRel.Logs
{
    // The static log under its newer name: writes through JellyLog.
    public static class JalsaVio
    {
        public static void Log(string message, LogLevelType logLevel = LogLevelType.Log, params object[] args)
        {
            JellyLog.Log(message, logLevel, args);
        }
    }
}
