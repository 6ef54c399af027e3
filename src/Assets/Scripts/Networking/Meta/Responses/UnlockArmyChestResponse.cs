/*
 * The army chest unlock result, holding an int OpenEndTime.
 */
using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Responses {

    [Skip]
    public class UnlockArmyChestResponse : BaseResponse {
        public int OpenEndTime { get; set; }
    }
}
