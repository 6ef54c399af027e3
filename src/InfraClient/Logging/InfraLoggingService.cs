/*
 * Forwards log messages from registered sources to a remote queue as error reports. Each source
 * raises MessageLogged, and each message then passes through the same steps: ShouldSendMessage
 * filters it, it is truncated, the creator turns it into ClientLogData, the SQS communicator sends
 * it, and ClientLogSent announces it. Initialize must run before any message arrives, because
 * filtering, truncation and sending read the configuration, communicator and creator that it sets
 * up; the constructor calls it before registering the Unity source. The preloader blacklist and
 * the player id are shared state read on every message.
 */
using System.Collections.Generic;
using System.Linq;
using MideRel.Configuration.BuiltIn;
using MideRel.InfraClient.Logging.Configuration;
using MideRel.InfraClient.Logging.Data;
using MideRel.InfraClient.Logging.Sources;
using MideRel.InfraClient.SQS;
using Assets.Scripts.Networking.Meta.Objects;
using MideRel.Utils;

namespace MideRel.InfraClient.Logging
{
    public class InfraLoggingService : IInfraLoggingService
    {
        #region Class Fields

        private const string ERROR_REPORT_MESSAGE_TYPE = "ErrorReport";

        protected InfraLoggingConfiguration LoggingConfiguration;
        protected ISqsCommunicator Communicator;
        protected IClientLogDataCreator ClientLogCreator;

        /// <summary>
        /// Subscribed sources; checking membership keeps the same source from being subscribed
        /// twice.
        /// </summary>
        protected readonly List<ILoggingSource> LoggingSources = new List<ILoggingSource>();

        #endregion

        #region Constructors

        public InfraLoggingService(InfraLoggingConfiguration loggingConfiguration, BuildConfiguration buildConfiguration)
        {
            Initialize(loggingConfiguration, buildConfiguration);
            RegisterLogSource(new UnityApplicationLoggingSource());
        }
        #endregion
        /// <summary>
        /// Stays empty until SetPlayerId gets a non-empty id; it is sent with every log.
        /// </summary>
        private string _playerId = string.Empty;

        #region Public Members

        /// <summary>
        /// Null until the preloader data callback runs; while it is null, no blacklist filtering
        /// happens.
        /// </summary>
        private string[] _blacklist;

        public event System.Action<ClientLogData> ClientLogSent;

        public void Initialize(InfraLoggingConfiguration loggingConfiguration, BuildConfiguration buildConfiguration)
        {
            ArgumentValidator.AssertNotNull(loggingConfiguration, "loggingConfiguration");
            LoggingConfiguration = loggingConfiguration;

            // Needs LoggingConfiguration to be assigned already, since the communicator reads its
            // Url.
            SetupCommunicator();

            // Throws if GameId is null or empty, because the creator requires it.
            ClientLogCreator = new DefaultClientLogDataCreator(loggingConfiguration.GameId, buildConfiguration.BundleVersion);

            // Get blacklist from preloader data
            PreloaderData.LoadData().Done(delegate(PreloaderData data)
                                          {
                                              _blacklist = data.LogBlacklist;
                                          });
        }

        private void SetupCommunicator()
        {
            SqsCommunicator communicator = new SqsCommunicator(LoggingConfiguration.Url);
            communicator.SqsLogger.IsEnabled = false;

            Communicator = communicator;
        }


        public void RegisterLogSource(ILoggingSource source)
        {
            ArgumentValidator.AssertNotNull(source, "source");
            if (LoggingSources.Contains(source))
            {
                return;
            }
            // Without the Contains check, a repeated registration would subscribe twice and send
            // each message twice.
            source.MessageLogged += OnSourceMessageLogged;
            LoggingSources.Add(source);
        }

        public void UnregisterLogSource(ILoggingSource source)
        {
            ArgumentValidator.AssertNotNull(source, "source");

            if (!LoggingSources.Contains(source))
            {
                return;
            }

            source.MessageLogged -= OnSourceMessageLogged;
            // Removal also disposes the source, so the service ends the source's lifetime as well
            // as its subscription.
            source.Dispose();
            LoggingSources.Remove(source);
        }

        public void UnregisterAllLogSources()
        {
            foreach (var loggingSource in LoggingSources)
            {
                loggingSource.MessageLogged -= OnSourceMessageLogged;
                loggingSource.Dispose();
            }
            LoggingSources.Clear();
        }

        public void SetPlayerId(string playerId)
        {
            // Null or empty ids are ignored, so a known id cannot be cleared this way.
            if (string.IsNullOrEmpty(playerId))
            {
                return;
            }
            _playerId = playerId;
        }

        protected virtual void OnSourceMessageLogged(string condition, string stackTrace, LoggingLevelType logLevel)
        {
            if (!ShouldSendMessage(condition, stackTrace, logLevel))
            {
                return;
            }

            // Truncation runs after filtering, so the filters see the full text. With a limit of
            // 100, a 250-character condition keeps its first 100 characters; with a limit of 0,
            // any non-empty text becomes empty.
            if (!string.IsNullOrEmpty(condition) && condition.Length > LoggingConfiguration.MaxLogMessageLength)
            {
                condition = condition.Substring(0, LoggingConfiguration.MaxLogMessageLength);
            }
            if (!string.IsNullOrEmpty(stackTrace) && stackTrace.Length > LoggingConfiguration.MaxLogMessageLength)
            {
                stackTrace = stackTrace.Substring(0, LoggingConfiguration.MaxLogMessageLength);
            }

            ClientLogData logData = ClientLogCreator.CreateLogData(condition, stackTrace, logLevel, _playerId);
            SendClientLog(logData);
        }

        protected virtual bool ShouldSendMessage(string condition, string stackTrace, LoggingLevelType logLevel)
        {
            if (string.IsNullOrEmpty(condition))
            {
                return false;
            }

            // Relies on the numeric order of LoggingLevelType: levels below the configured minimum
            // are dropped.
            if (logLevel < LoggingConfiguration.MinLoggingLevel)
            {
                return false;
            }

            if (LoggingConfiguration.IgnoredPhrases != null)
            {

                //Check for Ignored Phrases
                string lowerCondition = condition.ToLower();
                // Ignored phrases are matched against the lowercased condition, while blacklist
                // entries below are matched against the text as logged.
                foreach (var ignoredPhrase in LoggingConfiguration.IgnoredPhrases)
                {
                    if (lowerCondition.Contains(ignoredPhrase))
                    {
                        return false;
                    }
                }
            }

            if(_blacklist != null)
            {
                for (int i = 0; i < _blacklist.Length; ++i)
                {
                    if(condition.Contains(_blacklist[i]))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        protected virtual void SendClientLog(ClientLogData logData)
        {
            ArgumentValidator.AssertNotNull(logData, "logData");

            // Every message goes to the default endpoint (an empty path) with the ErrorReport
            // type, whatever its level; the level travels inside the log data.
            Communicator.SendMessage(string.Empty, logData, ERROR_REPORT_MESSAGE_TYPE);

            // Listeners get the same object that was passed to the communicator.
            ClientLogSent.SafeInvoke(logData);
        }


        #endregion
    }
}
