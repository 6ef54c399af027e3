using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Objects {

    [Skip]
    public class SocialData {

        public string InviteFriendUrl { get; set; }

        public int OnlineFriends { get; set; }

        public int PendingFriendRequests { get; set; }
    }
}
