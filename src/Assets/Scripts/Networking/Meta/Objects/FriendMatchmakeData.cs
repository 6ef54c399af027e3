using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Objects {

    // The game server of the friend the player joins.
    [Skip]
    public class FriendMatchmakeData : MatchmakeData {
    }
}
