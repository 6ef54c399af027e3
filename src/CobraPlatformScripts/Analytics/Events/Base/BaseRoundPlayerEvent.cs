using Beebyte.Obfuscator;

namespace Assets.Scripts.Analytics.Events.Base
{
    // An event about a player inside a round.
    [Skip]
    public abstract class BaseRoundPlayerEvent : CobraAbstractPlayerEvent
    {
        protected BaseRoundPlayerEvent(string distinctId) : base(distinctId)
        {
        }
    }
}
