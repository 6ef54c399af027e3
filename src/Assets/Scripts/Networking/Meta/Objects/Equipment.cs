using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Objects {

    // An ability equipped in one of a unit's slots.
    [Skip]
    public class Equipment {

        public Equipment(string itemId, int slot) {
            ItemId = itemId;
            Slot = slot;
        }

        public string ItemId { get; set; }

        public int Slot { get; set; }
    }
}
