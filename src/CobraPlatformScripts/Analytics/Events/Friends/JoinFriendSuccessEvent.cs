using Assets.Scripts.Analytics.Events.Base;
using Beebyte.Obfuscator;

namespace Analytics.Events.Friends
{
    // The game server placed a player in the round of the friend they asked to join.
    [Skip]
    public class JoinFriendSuccessEvent : CobraAbstractPlayerEvent
    {
        public JoinFriendSuccessEvent(string distinctId) : base(distinctId)
        {
        }

        public override string EventName
        {
            get { return "Join_Friend_Success"; }
        }

        public string RemoteUserID
        {
            get; set;
        }

        public int RemoteUserArena
        {
            get; set;
        }
    }
}
