using Assets.Scripts.Analytics.Events.Base;
using Beebyte.Obfuscator;

namespace Analytics.Events.Friends
{
    // The friends panel was closed: how many friends and pending requests it listed.
    [Skip]
    public class FriendsScreenCloseEvent : CobraAbstractPlayerEvent
    {
        public FriendsScreenCloseEvent(string distinctId) : base(distinctId)
        {
        }

        public override string EventName
        {
            get { return "Friends_Screen_Close"; }
        }

        public int TotalFriends
        {
            get; set;
        }

        public int PendingRequests
        {
            get; set;
        }
    }
}
