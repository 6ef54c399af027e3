using Assets.Scripts.Analytics.Events.Base;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Analytics.Events
{
    // A chest the player opened (from a slot, bought, or the monster/crown chest) and what it gave.
    [Skip]
    public class ChestOpenedEvent : CobraAbstractPlayerEvent
    {
        public ChestOpenedEvent(string distinctId) : base(distinctId)
        {
        }

        public override string EventName
        {
            get { return "Chest_Open"; }
        }

        public string ChestType
        {
            get; set;
        }

        public int TotalCoinsEarned
        {
            get; set;
        }

        public int TotalGemsEarned
        {
            get; set;
        }

        public string ChestGainedAbilities
        {
            get; set;
        }

        public string NewAbilityTypes
        {
            get; set;
        }

        public int RemainingTime
        {
            get; set;
        }

        public int PaidGems
        {
            get; set;
        }
    }
}
