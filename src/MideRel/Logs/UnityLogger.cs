using System;
using UnityEngine;

namespace MideRel.Logs
{
    // Writes framework log lines to UnityEngine.Debug, each with an optional prefix.
    public class UnityLogger : IJellyLogger
    {
        #region Private Fields

        private readonly string _prefix;

        #endregion

        #region Constructors

        public UnityLogger() : this(string.Empty)
        {
        }

        public UnityLogger(string prefix)
        {
            _prefix = prefix ?? string.Empty;
            IsEnabled = true;
        }

        #endregion

        #region IJellyLogger

        public bool IsEnabled { get; set; }

        public void Log(string message, LogLevelType logLevel = LogLevelType.Log, params object[] args)
        {
            if (!IsEnabled)
            {
                return;
            }

            string line = _prefix.Length > 0 ? string.Format("{0} {1}", _prefix, LoggerUtils.Format(message, args)) : LoggerUtils.Format(message, args);

            switch (logLevel)
            {
                case LogLevelType.Warn:
                    Debug.LogWarning(line);
                    break;
                case LogLevelType.Error:
                case LogLevelType.Exception:
                    Debug.LogError(line);
                    break;
                default:
                    Debug.Log(line);
                    break;
            }
        }

        #endregion
    }
}
