using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Objects {

    [Skip]
    public class RoundEndPlayerData {

        public string Id { get; set; }

        // The player's place in the round's score table (1 is the best).
        public int RoundRank { get; set; }
    }
}
