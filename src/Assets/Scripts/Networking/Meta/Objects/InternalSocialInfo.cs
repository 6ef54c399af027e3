using Assets.Scripts.Networking.Meta.Types;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Objects {

    [Skip]
    public class InternalSocialInfo {

        public SocialStateType State { get; set; }

        // The friend the player came to play with (or whose squad it joined).
        public string FriendId { get; set; }

        // Player ids of the friends in the same game session.
        public string[] SessionFriends { get; set; }
    }
}
