using Assets.Scripts.Analytics.Events.Base;
using Beebyte.Obfuscator;

namespace Analytics.Events.Friends
{
    // The player answered a friend request.
    [Skip]
    public class FriendRequestEvent : CobraAbstractPlayerEvent
    {
        public FriendRequestEvent(string distinctId) : base(distinctId)
        {
        }

        public override string EventName
        {
            get { return "Friend_Request"; }
        }

        public string RemoteUserID
        {
            get; set;
        }

        public int RemoteUserArena
        {
            get; set;
        }

        public string FriendRequestAction
        {
            get; set;
        }
    }
}
