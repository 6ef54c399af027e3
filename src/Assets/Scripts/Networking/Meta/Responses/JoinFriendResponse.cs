/*
 * The result of joining a friend, holding the friend matchmaking data.
 */
using Assets.Scripts.Networking.Meta.Objects;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Responses {

    [Skip]
    public class JoinFriendResponse : BaseResponse {

        public FriendMatchmakeData Matchmake { get; set; }
    }
}
