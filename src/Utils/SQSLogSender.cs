/*
 * Forwards Unity log messages to an SQS queue in batches. Init subscribes to
 * Application.logMessageReceived, and each message that passes the blacklist and severity filter
 * is wrapped in a LogSqsMessage and buffered. The buffer is sent and cleared when it fills, on a
 * timed coroutine, and on application quit. _isDumping keeps messages logged during a send out of
 * the batch being sent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Managers;
using Assets.Scripts.Types;
using MideRel.InfraClient.SQS;
using MideRel.Utils;
using UnityEngine;

namespace Assets.Scripts.Utils
{
    public static class SQSLogSender
    {
        private static bool _isInit;
        private static int _maxLogBufferSize;
        private static List<LogSqsMessage> _queue;
        private static SqsCommunicator _communicator;
        private static LogSeverityLevel _minSeverityLevel;
        private static bool _isDumping;
        private static string[] _blacklist;

        public static void Init(string sqsUrl, int maxLogBufferSize, float dumpTimeInterval, LogSeverityLevel minSeverityLevel = LogSeverityLevel.Warning)
        {
            // Only the first valid call takes effect. Invalid arguments leave the sender
            // uninitialised, so a later call can still succeed.
            if (_isInit || maxLogBufferSize <= 0 || dumpTimeInterval <= 0 || string.IsNullOrEmpty(sqsUrl))
            {
                return;
            }

            Debug.LogFormat("SQS logger enabled, max buffer: {0}, dump interval: {1}, min severity: {2}", maxLogBufferSize, dumpTimeInterval, minSeverityLevel);
            _minSeverityLevel = minSeverityLevel;
            _maxLogBufferSize = maxLogBufferSize;
            _queue = new List<LogSqsMessage>(maxLogBufferSize * 2);
            _communicator = new SqsCommunicator(sqsUrl);

            if (GlobalConfigManager.instance != null && GlobalConfigManager.instance.LogBlacklist != null)
            {
                _blacklist = GlobalConfigManager.instance.LogBlacklist;
            }
            // Each config update replaces the blacklist; a null list turns substring filtering
            // off.
            GlobalConfigManager.ConfigUpdated += () => _blacklist = GlobalConfigManager.instance.LogBlacklist;

            Application.logMessageReceived += ApplicationOnLogMessageReceived;
            JBMonoHelper.HelperGameObject.StartCoroutine(TimeDumper(dumpTimeInterval));
            JBMonoHelper.HelperGameObject.ApplicationQuit += TryDumpLogQueue;
            _isInit = true;
        }

        private static IEnumerator TimeDumper(float dumpTimeInterval)
        {
            while (true)
            {
                // WaitForSeconds follows scaled time, so a timeScale of 0 also pauses the timed
                // flush.
                yield return new WaitForSeconds(dumpTimeInterval);
                TryDumpLogQueue();
            }
        }

        private static void ApplicationOnLogMessageReceived(string condition, string stackTrace, LogType type)
        {
            if (_isDumping)
            {
                return;
            }

            if (_blacklist != null)
            {
                for (int index = 0; index < _blacklist.Length; index++)
                {
                    string blacklistedWord = _blacklist[index];
                    // A message is dropped if its text contains any blacklisted substring; the
                    // stack trace is not checked.
                    if (condition.Contains(blacklistedWord))
                    {
                        return;
                    }
                }
            }

            LogSeverityLevel logSeverityLevel;
            switch (type)
            {
                case LogType.Error:
                case LogType.Assert:
                case LogType.Exception:
                    logSeverityLevel = LogSeverityLevel.Error;
                    break;
                case LogType.Warning:
                    logSeverityLevel = LogSeverityLevel.Warning;
                    break;
                case LogType.Log:
                    logSeverityLevel = LogSeverityLevel.Debug;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("type", type, null);
            }

            // Levels are compared by their enum numeric order; plain Log messages map to Debug.
            if (logSeverityLevel < _minSeverityLevel)
            {
                return;
            }

            // The timestamp is UTC with milliseconds and a literal Z suffix. Server id, port and
            // app version are read from static state at logging time.
            LogSqsMessage message = new LogSqsMessage
            {
                ServerId = WelrenexNetworkManager.ServerId,
                Message = condition,
                Stacktrace = stackTrace,
                Severity = (int)logSeverityLevel,
                Port = WelrenexNetworkManager.GameliftPort,
                Timestamp = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ"),
                AppVersion = StaticConfigurationManager.BuildConfiguration.BundleVersion
            };

            _queue.Add(message);
            // The buffer is flushed as soon as it reaches the threshold, so it never holds more
            // than maxLogBufferSize messages.
            if (_queue.Count >= _maxLogBufferSize)
            {
                TryDumpLogQueue();
            }
        }

        private static void InternalLog(string text, params object[] parameters)
        {
            Debug.LogFormat(text, parameters);
        }

        private static void TryDumpLogQueue()
        {
            if (_queue.Count == 0)
            {
                return;
            }

            // Set before InternalLog, so that progress line and anything logged during the send
            // are ignored rather than appended.
            _isDumping = true;
            InternalLog("Dumping SQS logs ({0} total)", _queue.Count);
            try
            {
                _communicator.SendMessage(string.Empty, _queue, "none");
            }
            catch
            {
                // Do nothing
            }
            // The list is cleared whether or not SendMessage threw, so a failed batch is
            // discarded.
            _queue.Clear();
            _isDumping = false;
        }

        /// <summary>
        /// Payload for one log entry; the whole buffered list is passed to a single SendMessage
        /// call.
        /// </summary>
        public class LogSqsMessage
        {
            public string ServerId { get; set; }
            public string Timestamp { get; set; }
            public int Port { get; set; }
            public int Severity { get; set; }
            public string Message { get; set; }
            public string Stacktrace { get; set; }
            public string AppVersion { get; set; }
        }
    }
}
