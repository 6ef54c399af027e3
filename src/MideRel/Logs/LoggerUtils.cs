using System;

namespace MideRel.Logs
{
    public static class LoggerUtils
    {
        // Logs through the given logger when there is one and it is enabled; a failing logger never breaks the caller.
        public static void SafeLog(IJellyLogger logger, string message, LogLevelType logLevel = LogLevelType.Log, params object[] args)
        {
            if (logger == null || !logger.IsEnabled)
            {
                return;
            }

            try
            {
                logger.Log(message, logLevel, args);
            }
            catch (Exception exception)
            {
                UnityEngine.Debug.LogException(exception);
            }
        }

        // Formats a message with its arguments; a message that does not fit its arguments is kept with them appended.
        public static string Format(string message, object[] args)
        {
            message = message ?? string.Empty;
            if (args == null || args.Length == 0)
            {
                return message;
            }

            try
            {
                return string.Format(message, args);
            }
            catch (FormatException)
            {
                return message + " " + string.Join(", ", args);
            }
        }
    }
}
