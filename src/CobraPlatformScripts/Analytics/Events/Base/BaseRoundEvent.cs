using Analytics.Events.Base;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Analytics.Events.Base
{
    // An event about the round as a whole, sent by the game server under its own id.
    [Skip]
    public abstract class BaseRoundEvent : CobraAbstractEvent
    {
        protected BaseRoundEvent(string distinctId) : base(distinctId)
        {
        }
    }
}
