using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Objects.Chests {

    [Skip]
    public class MonsterChestData : BaseChestData {

        // Monster wins not claimed yet.
        public int Wins { get; set; }
    }
}
