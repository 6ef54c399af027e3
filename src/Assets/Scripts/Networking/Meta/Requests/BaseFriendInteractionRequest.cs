/*
 * A session request aimed at another player, named by PublicId. The friend, join and squad-invite
 * requests derive from it.
 */
using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Requests {

    [Skip]
    public class BaseFriendInteractionRequest : BaseUserRequest {

        public BaseFriendInteractionRequest(string sessionToken, string publicId) : base(sessionToken) {
            PublicId = publicId;
        }

        public string PublicId { get; set; }
    }
}
