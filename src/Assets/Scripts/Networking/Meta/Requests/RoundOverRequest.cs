/*
 * A report sent when a round ends, authenticated by API key without a session token. It carries
 * the winning side, end data for each player, the server and game session ids, and a monster star
 * count.
 */
using System.Collections.Generic;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Types;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Requests {

    [Skip]
    public class RoundOverRequest : BaseGeneralInternalRequest {

        public RoundOverRequest(string apiKey, string version) : base(apiKey, version) {
        }

        public UnitMetaType Winner { get; set; }

        public List<RoundEndPlayerData> PlayersData { get; set; }

        public string ServerId { get; set; }

        public string GameSessionId { get; set; }

        public int MonsterStars { get; set; }
    }
}
