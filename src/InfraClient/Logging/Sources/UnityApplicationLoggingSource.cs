/*
 * Adapts Unity's log callback to the ILoggingSource event. It subscribes to
 * Application.logMessageReceived on construction, converts each LogType to a LoggingLevelType,
 * re-raises the message, and unsubscribes in Dispose.
 */
using UnityEngine;

namespace MideRel.InfraClient.Logging.Sources
{
    public class UnityApplicationLoggingSource : ILoggingSource
    {

        public UnityApplicationLoggingSource()
        {
            Application.logMessageReceived += OnLogReceived;
        }


        public event System.Action<string, string, LoggingLevelType> MessageLogged;

        #region --Internals--

        private void OnLogReceived(string condition, string stackTrace, LogType type)
        {
            MessageLogged.SafeInvoke(condition, stackTrace, TranslateUnityErrorType(type));
        }

        /// <summary>
        /// Assert and Error both map to Error, Exception maps to Fatal, Warning to Warn and plain
        /// Log to Debug; any other value maps to None.
        /// </summary>
        private LoggingLevelType TranslateUnityErrorType(LogType toTranslate)
        {
            switch (toTranslate)
            {
                case LogType.Assert:
                    return LoggingLevelType.Error;

                case LogType.Error:
                    return LoggingLevelType.Error;

                case LogType.Warning:
                    return LoggingLevelType.Warn;

                case LogType.Log:
                    return LoggingLevelType.Debug;

                case LogType.Exception:
                    return LoggingLevelType.Fatal;

                default:
                    return LoggingLevelType.None;
            }
        }
        #endregion

        public void Dispose()
        {
            // Without this, the static Application event keeps the source alive and still raising
            // messages.
            Application.logMessageReceived -= OnLogReceived;
        }
    }
}
