/*
 * Global leaderboard data, plus the player's own position in it.
 */
using Assets.Scripts.Networking.Meta.Objects;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Responses {

    [Skip]
    public class GetGlobalLeaderboardsResponse : BaseResponse {

        public LeaderboardData Leaderboard { get; set; }

        public int PlayerPosition { get; set; }
    }
}
