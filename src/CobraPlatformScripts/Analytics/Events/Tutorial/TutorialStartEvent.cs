/*
 * Marks the start of the tutorial as "Tutorial_Start", carrying nothing beyond what
 * CobraAbstractPlayerEvent supplies.
 */
using Assets.Scripts.Analytics.Events.Base;
using Beebyte.Obfuscator;

namespace Analytics.Events.Tutorial
{
    [Skip]
    public class TutorialStartEvent : CobraAbstractPlayerEvent
    {
        public TutorialStartEvent(string distinctId) : base(distinctId)
        {
        }

        public override string EventName
        {
            get { return "Tutorial_Start"; }
        }
    }
}
