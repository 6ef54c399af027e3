/*
 * The crown chest opening result, adding points and a next chest value.
 */
using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Responses {

    [Skip]
    public class OpenCrownChestResponse : OpenChestResponse {
        public int Points { get; set; }

        public int NextChest { get; set; }
    }
}
