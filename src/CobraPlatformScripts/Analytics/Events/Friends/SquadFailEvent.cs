using Assets.Scripts.Analytics.Events.Base;
using Beebyte.Obfuscator;

namespace Analytics.Events.Friends
{
    // A squad that did not come together in the round, and the squad mate who is missing.
    [Skip]
    public class SquadFailEvent : CobraAbstractPlayerEvent
    {
        public SquadFailEvent(string distinctId) : base(distinctId)
        {
        }

        public override string EventName
        {
            get { return "Squad_Fail"; }
        }

        public string FailData
        {
            get; set;
        }

        public string MissingRemoteUserID
        {
            get; set;
        }
    }
}
