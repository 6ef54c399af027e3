using Assets.Scripts.Analytics.Events.Base;
using Beebyte.Obfuscator;

namespace Analytics.Events.Friends
{
    // The outcome of a squad invitation: the meta server's answer or the realtime message about it.
    [Skip]
    public class SquadRequestEvent : CobraAbstractPlayerEvent
    {
        public SquadRequestEvent(string distinctId) : base(distinctId)
        {
        }

        public override string EventName
        {
            get { return "Squad_Request"; }
        }

        public string SquadRequestResult
        {
            get; set;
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
