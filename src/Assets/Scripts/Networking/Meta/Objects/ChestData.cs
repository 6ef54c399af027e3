using System.Collections.Generic;
using Assets.Scripts.Networking.Meta.Types;
using Assets.Scripts.Types;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Objects {

    [Skip]
    public class ChestData {

        public ChestType Type { get; set; }

        public int Coins { get; set; }

        public int Gems { get; set; }

        public Dictionary<AbilityType, int> Items { get; set; }
    }
}
