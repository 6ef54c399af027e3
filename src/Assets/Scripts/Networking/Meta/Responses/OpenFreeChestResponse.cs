/*
 * The free chest opening result, adding the free chest count and the time until the next one.
 */
using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Responses {

    [Skip]
    public class OpenFreeChestResponse : OpenChestResponse {
        public int FreeChests { get; set; }

        public int TimeUntilNextFreeChest { get; set; }
    }
}
