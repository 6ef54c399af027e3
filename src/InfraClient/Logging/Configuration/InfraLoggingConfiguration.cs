/*
 * Settable logging options: the queue URL, the game id, the minimum level sent, the truncation
 * length, and phrases that cause a message to be skipped.
 */
using MideRel.Configuration.Interfaces;

namespace MideRel.InfraClient.Logging.Configuration
{
    public class InfraLoggingConfiguration : IConfigurable
    {
        #region Public Properties

        public string Url { get; set; }

        public string GameId { get; set; }

        public LoggingLevelType MinLoggingLevel { get; set; }

        public int MaxLogMessageLength { get; set; }

        public string[] IgnoredPhrases { get; set; }

        #endregion
    }
}
