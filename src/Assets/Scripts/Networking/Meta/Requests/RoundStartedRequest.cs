/*
 * A report of a round starting, authenticated by API key. It carries the session, server and map
 * ids, plus the player ids on the monster side and on the army side.
 */
using System.Collections.Generic;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Requests {

    [Skip]
    public class RoundStartedRequest : BaseGeneralInternalRequest {
        public string GameSessionId;
        public RoundStartedRequest(string apiKey, string version) : base(apiKey, version) {
        }

        public List<string> MonstersPlayerIds { get; set; }

        public List<string> ArmyPlayerIds { get; set; }

        public string ServerId { get; set; }

        public string MapId { get; set; }
    }
}
