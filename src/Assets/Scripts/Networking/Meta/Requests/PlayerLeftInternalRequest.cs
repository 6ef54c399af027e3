/*
 * A request built on the server reporting that a player left a game session. On top of the base
 * snapshot it carries the player, server and session ids, a relative time and a disconnect flag.
 */
using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Requests {
    [Skip]
    public class PlayerLeftInternalRequest : BaseInternalServerUpdateRequest {
        public string GameSessionId;
        public string PlayerId;

        public string ServerId;

        public float RelativeTime;

        public PlayerLeftInternalRequest(string sessionToken, string apiKey, string version) : base(sessionToken, apiKey, version) {
        }

        /// <summary>
        /// Runs after the base constructor, so the given count replaces the live human-player count
        /// computed there. Timestamp and SumRank keep their computed values.
        /// </summary>
        public PlayerLeftInternalRequest(string sessionToken, string apiKey, string version, int playerAmount) : base(sessionToken, apiKey, version) {
            PlayersAmount = playerAmount;
        }

        public bool IsDisconnect { get; set; }
    }
}
