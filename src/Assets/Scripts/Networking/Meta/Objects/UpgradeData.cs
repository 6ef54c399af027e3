/*
 * Upgrade figures for an item: an amount and a cash value.
 */
using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Objects {

    [Skip]
    public class UpgradeData {

        public int Amount { get; set; }

        public int Cash { get; set; }
    }
}
