using UnityEngine;

namespace MideRel.InfraClient.Logging.Data
{
    /// <summary>
    /// One error report, sent to the queue as JSON. The constructor fills the platform fields;
    /// AppVersion, PlayerId, LogLevel and ExtraData are left for the caller.
    /// </summary>
    public class ClientLogData
    {
        #region Class Fields
        // the game id this data regards to.
        public string GameId;
        // the client app version
        public string AppVersion;
        // error hint (first line of stack trace)
        public string ErrorHint;
        // error name (basically, the error itself)
        public string ErrorName;
        // the client's platform
        public string Platform;
        public string PlatformVersion;
        // the raw data sent (usually the error + stack trace)
        public string RawData;
        // internal implementation - additional data usually not required
        public object ExtraData;
        // player id if available
        public string PlayerId;

        /// <summary>
        /// Upper-case level name, e.g. Warn becomes "WARN".
        /// </summary>
        public string LogLevel;
        #endregion

        #region Constructors
        public ClientLogData(string gameId, string errorHint, string errorName, string rawData)
        {
            this.GameId = gameId;
            this.ErrorHint = errorHint;
            this.ErrorName = errorName;
            this.RawData = rawData;

            this.Platform = Application.platform.ToString();
            this.PlatformVersion = SystemInfo.operatingSystem;
        } 
        #endregion
    }
}
