/*
 * The result of answering a friend request, holding the connected friend's data.
 */
using Assets.Scripts.Networking.Meta.Objects;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Responses {

    [Skip]
    public class RespondFriendRequestResponse : BaseResponse {

        public ConnectedFriendData FriendData { get; set; }
    }
}
