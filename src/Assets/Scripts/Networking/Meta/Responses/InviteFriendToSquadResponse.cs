/*
 * The result of a squad invite, holding a Timeout value.
 */
using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Responses {

    [Skip]
    public class InviteFriendToSquadResponse : BaseResponse {

        public int Timeout { get; set; }
    }
}
