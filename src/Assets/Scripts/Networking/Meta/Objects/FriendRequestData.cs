using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Objects {

    // A player who asked to be the local player's friend.
    [Skip]
    public class FriendRequestData : BaseFriendData {
    }
}
