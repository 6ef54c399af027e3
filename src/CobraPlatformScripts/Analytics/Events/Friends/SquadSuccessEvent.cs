using Assets.Scripts.Analytics.Events.Base;
using Beebyte.Obfuscator;

namespace Analytics.Events.Friends
{
    // A squad whose members all reached the same round (one event per member, naming a squad mate).
    [Skip]
    public class SquadSuccessEvent : CobraAbstractPlayerEvent
    {
        public SquadSuccessEvent(string distinctId) : base(distinctId)
        {
        }

        public override string EventName
        {
            get { return "Squad_Success"; }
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
