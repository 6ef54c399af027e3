/*
 * Static session helpers: both calls report success without doing anything, and the Enabled flag
 * is fixed at false.
 */
using System.Threading;

namespace Assets.Scripts.Units.Network {
	public static class GameLiftManager {
		const string GameLogsPath = @"c:\game\logs";
		const string GameErrorsPath = @"c:\game\error";
		const int INIT_RETRIES = 2;
		const int MaxHealthyTimeWithNoConnections = 120;
		
		static bool _isInit;
		static bool _isTerminated;
		public static readonly bool Enabled = false;

		static Thread _connectedPlayersCheckThread;

		public static bool EndPlayerSession(string playerSession) {
			return true;
		}

		/// <summary>
		/// Returns true for any id, including null or empty.
		/// </summary>
		public static bool TryAcceptPlayerSession(string playerSessionId) {
			return true;
		}
	}
}
