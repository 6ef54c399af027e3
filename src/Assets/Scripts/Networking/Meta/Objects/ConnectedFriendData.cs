using Assets.Scripts.Networking.Meta.Types;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Objects {

    [Skip]
    public class ConnectedFriendData : BaseFriendData {

        public FriendConnectivityStatusType Status { get; set; }
    }
}
