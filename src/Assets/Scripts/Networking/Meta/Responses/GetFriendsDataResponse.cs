/*
 * The friend list result, with pending friend requests and connected friends held in two separate
 * arrays.
 */
using Assets.Scripts.Networking.Meta.Objects;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Responses {

    [Skip]
    public class GetFriendsDataResponse : BaseResponse {

        public FriendRequestData[] FriendRequests { get; set; }

        public ConnectedFriendData[] Friends { get; set; }
    }
}
