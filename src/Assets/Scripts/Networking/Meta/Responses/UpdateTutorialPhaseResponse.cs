/*
 * The tutorial update result, naming a chest type as the ChestType enum.
 */
using Assets.Scripts.Networking.Meta.Types;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Responses {

    [Skip]
    public class UpdateTutorialPhaseResponse : BaseResponse {

        public ChestType ChestType { get; set; }
    }
}
