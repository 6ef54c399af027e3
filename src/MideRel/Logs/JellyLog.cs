namespace MideRel.Logs
{
    // The framework's static log, for code that has no logger of its own.
    public static class JellyLog
    {
        private static readonly IJellyLogger DefaultLogger = new UnityLogger();

        public static void Log(string message, LogLevelType logLevel = LogLevelType.Log, params object[] args)
        {
            LoggerUtils.SafeLog(DefaultLogger, message, logLevel, args);
        }
    }
}
