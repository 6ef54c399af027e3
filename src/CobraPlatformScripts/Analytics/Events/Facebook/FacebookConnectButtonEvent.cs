using Assets.Scripts.Analytics.Events.Base;
using Beebyte.Obfuscator;

namespace Analytics.Events.Facebook
{
    // The player pressed a Facebook connect button, and what screen offered it.
    [Skip]
    public class FacebookConnectButtonEvent : CobraAbstractPlayerEvent
    {
        public FacebookConnectButtonEvent(string distinctId) : base(distinctId)
        {
        }

        public override string EventName
        {
            get { return "FB_Connect_Click"; }
        }

        public string TriggeredBy
        {
            get; set;
        }
    }
}
