using Assets.Scripts.Networking.Meta.Types;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Objects {

    [Skip]
    public class RoundOverPlayerResult {
        public string Id;

        public int RankPoints;

        public int TotalRankPoints;

        public int MaxRankPoints;

        public int Arena;

        public int Cash;

        public int Gems;

        public int StarPoints;

        public int CrownPoints;

        public ChestType ChestType;

        public bool ReceivedCrownChest;

        public bool ReceivedMonsterChest;
    }
}
