/*
 * The answer to a player leaving: the player id with RankPoints and TotalRankPoints.
 */
using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Responses {

    [Skip]
    public class PlayerLeftResponse : BaseResponse {
        public int RankPoints { get; set; }

        public int TotalRankPoints { get; set; }

        public string PlayerId { get; set; }
    }
}
