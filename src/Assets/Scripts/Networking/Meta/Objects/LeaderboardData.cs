using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Objects {

    [Skip]
    public class LeaderboardData {

        // The top of the leaderboard, best first.
        public PublicPlayerData[] Players { get; set; }

        // The players just above the requesting player.
        public PublicPlayerData[] TopRelativePlayers { get; set; }

        // The players just below the requesting player.
        public PublicPlayerData[] BottomRelativePlayers { get; set; }
    }
}
