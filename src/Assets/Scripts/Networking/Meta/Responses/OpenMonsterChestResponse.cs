/*
 * The monster chest opening result, adding a next chest value and a win count.
 */
using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Responses {

    [Skip]
    public class OpenMonsterChestResponse : OpenChestResponse {

        public int NextChest { get; set; }

        public int Wins { get; set; }
    }
}
