/*
 * Answers another player's friend request. The base holds the session token and that player's
 * PublicId, and the action type says how to respond.
 */
using Assets.Scripts.Networking.Meta.Types;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Requests {

    [Skip]
    public class RespondFriendRequestRequest : BaseFriendInteractionRequest {

        public RespondFriendRequestRequest(string sessionToken, string publicId, FriendRequestActionType friendRequestAction) : base(sessionToken, publicId) {
            FriendRequestAction = friendRequestAction;
        }

        public FriendRequestActionType FriendRequestAction { get; set; }
    }
}
