/*
 * Marks entry into the armory as "Armory_Enter"; it adds no fields, so beyond its name it carries
 * only what CobraAbstractPlayerEvent supplies.
 */
using Assets.Scripts.Analytics.Events.Base;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Analytics.Events.Meta
{
    [Skip]
    public class EnterArmoryEvent : CobraAbstractPlayerEvent
    {
        public EnterArmoryEvent(string distinctId) : base(distinctId)
        {
        }

        public override string EventName
        {
            get { return "Armory_Enter"; }
        }
    }
}
