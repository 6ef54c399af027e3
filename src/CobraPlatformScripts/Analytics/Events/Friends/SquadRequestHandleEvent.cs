using Assets.Scripts.Analytics.Events.Base;
using Beebyte.Obfuscator;

namespace Analytics.Events.Friends
{
    // The player answered a friend's squad invitation.
    [Skip]
    public class SquadRequestHandleEvent : CobraAbstractPlayerEvent
    {
        public SquadRequestHandleEvent(string distinctId) : base(distinctId)
        {
        }

        public override string EventName
        {
            get { return "Squad_Request_Handle"; }
        }

        public string RemoteUserID
        {
            get; set;
        }

        public string SquadRequestHandleAction
        {
            get; set;
        }
    }
}
