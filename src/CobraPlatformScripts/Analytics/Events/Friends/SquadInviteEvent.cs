using Assets.Scripts.Analytics.Events.Base;
using Beebyte.Obfuscator;

namespace Analytics.Events.Friends
{
    // The player clicked to invite a friend to a squad.
    [Skip]
    public class SquadInviteEvent : CobraAbstractPlayerEvent
    {
        public SquadInviteEvent(string distinctId) : base(distinctId)
        {
        }

        public override string EventName
        {
            get { return "Squad_Click"; }
        }

        public string RemoteUserID
        {
            get; set;
        }
    }
}
