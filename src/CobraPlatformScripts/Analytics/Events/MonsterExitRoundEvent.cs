/*
 * Reports a monster leaving a round as "Monster_Round_Exit" on BaseExitRoundEvent, with the same
 * kill breakdown, building count and distance as the end-of-round event.
 */
using Assets.Scripts.Analytics.Events.Base;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Analytics.Events
{
    [Skip]
    public class MonsterExitRoundEvent : BaseExitRoundEvent
    {
        public MonsterExitRoundEvent(string distinctId) : base(distinctId)
        {
        }

        /// <summary>
        /// The four kill counts are kept separate, so a total is their sum: 2 default, 1 main, 0
        /// secondary and 3 stepped give 6.
        /// </summary>
        public int DefaultAbilityKillingAmount
        {
            get; set;
        }

        public int MainAbilityKillingAmount
        {
            get; set;
        }

        public int SecondaryAbilityKillingAmount
        {
            get; set;
        }

        public int SteppedOnKillingAmount
        {
            get; set;
        }

        public int BuildingsDestroyed
        {
            get; set;
        }

        public float DistanceTraveled
        {
            get; set;
        }

        public override string EventName
        {
            get { return "Monster_Round_Exit"; }
        }
    }
}
