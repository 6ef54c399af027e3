using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Objects {

    [Skip]
    public class ServerLootGoblinSettings {

        public long SecondsUntilShow { get; set; }

        public float Chance { get; set; }

        // Added to the chance for every hour since the player last saw a loot goblin.
        public float ChanceIncreaseLevel { get; set; }

        public float ChanceWhenMiss { get; set; }
    }
}
