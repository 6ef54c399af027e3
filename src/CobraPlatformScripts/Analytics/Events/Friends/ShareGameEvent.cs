using Assets.Scripts.Analytics.Events.Base;
using Beebyte.Obfuscator;

namespace Analytics.Events.Friends
{
    // The player shared an invitation link to the game.
    [Skip]
    public class ShareGameEvent : CobraAbstractPlayerEvent
    {
        public ShareGameEvent(string distinctId) : base(distinctId)
        {
        }

        public override string EventName
        {
            get { return "Share_Click"; }
        }

        public string LinkID
        {
            get; set;
        }
    }
}
