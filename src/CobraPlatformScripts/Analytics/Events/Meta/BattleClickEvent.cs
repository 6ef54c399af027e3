using Assets.Scripts.Analytics.Events.Base;
using Beebyte.Obfuscator;

namespace Analytics.Events.Meta
{
    // The player pressed Battle in the lobby.
    [Skip]
    public class BattleClickEvent : CobraAbstractPlayerEvent
    {
        public BattleClickEvent(string distinctId) : base(distinctId)
        {
        }

        public override string EventName
        {
            get { return "Battle_Click"; }
        }
    }
}
