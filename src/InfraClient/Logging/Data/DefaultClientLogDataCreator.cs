/*
 * Builds ClientLogData records for the logging service, stamping each with the game id and app
 * version fixed at construction and using the first stack-trace line as the error hint.
 */
using System;
using MideRel.Utils;

namespace MideRel.InfraClient.Logging.Data
{
    public class DefaultClientLogDataCreator : IClientLogDataCreator
    {
        private readonly string _gameId = string.Empty;
        private readonly string _appVersion = string.Empty;

        public DefaultClientLogDataCreator(string gameId, string appVersion)
        {
            // A null or empty game id fails here; a missing app version is allowed and stays
            // empty.
            ArgumentValidator.AssertNotNullOrEmpty(gameId, "gameId");

            _gameId = gameId;

            if (!string.IsNullOrEmpty(appVersion))
            {
                _appVersion = appVersion;
            }
        }

        public ClientLogData CreateLogData(string condition, string stackTrace, LoggingLevelType logLevel, string playerId)
        {
            string errorHint = GetErrorHint(stackTrace);

            ClientLogData logData = new ClientLogData(_gameId, errorHint, condition, stackTrace)
            {
                AppVersion  = _appVersion,
                PlayerId    = playerId,
                LogLevel    = logLevel.ToString().ToUpper()
            };

            // Device details are best-effort: if gathering them throws, ExtraData stays null and
            // the record is still returned.
            try
            {
                logData.ExtraData = new DefaultExtraClientLogData();
            }
            catch { }
            return logData;
        }

        private static string GetErrorHint(string stackTrace)
        {
            string errorHint = string.Empty;
            if (!string.IsNullOrEmpty(stackTrace))
            {
                // Splits on each newline character, so "at A\r\nat B" gives the hint "at A", while
                // a trace that starts with a newline gives an empty hint.
                var lines = stackTrace.Split(Environment.NewLine.ToCharArray());
                if (lines.Length > 0)
                {
                    errorHint = lines[0].Trim();
                }
            }
            return errorHint;
        }
    }
}
