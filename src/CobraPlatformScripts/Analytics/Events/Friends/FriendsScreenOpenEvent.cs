using Assets.Scripts.Analytics.Events.Base;
using Beebyte.Obfuscator;

namespace Analytics.Events.Friends
{
    // The friends panel was shown: how many friends and pending requests it listed.
    [Skip]
    public class FriendsScreenOpenEvent : CobraAbstractPlayerEvent
    {
        public FriendsScreenOpenEvent(string distinctId) : base(distinctId)
        {
        }

        public override string EventName
        {
            get { return "Friends_Screen_Open"; }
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
