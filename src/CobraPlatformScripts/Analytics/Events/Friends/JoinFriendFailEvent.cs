using Assets.Scripts.Analytics.Events.Base;
using Beebyte.Obfuscator;

namespace Analytics.Events.Friends
{
    // A request to join a friend's round that the meta server refused, and why.
    [Skip]
    public class JoinFriendFailEvent : CobraAbstractPlayerEvent
    {
        public JoinFriendFailEvent(string distinctId) : base(distinctId)
        {
        }

        public override string EventName
        {
            get { return "Join_Friend_Fail"; }
        }

        public string RemoteUserID
        {
            get; set;
        }

        public int RemoteUserArena
        {
            get; set;
        }

        public string FailData
        {
            get; set;
        }
    }
}
