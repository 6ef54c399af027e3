/*
 * Records an ability upgrade as "Ability_Upgrade": which unit and ability were upgraded, the new
 * level, the currency spent and its price, plus three numbered slots each for item, upgrade and
 * balance parameters. The numbered slots have no fixed meaning in this class, so each caller
 * decides what goes into them, and unused slots read null or 0.
 */
using Assets.Scripts.Analytics.Events.Base;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Analytics.Events
{
    [Skip]
    public class ItemUpgradeEvent : CobraAbstractPlayerEvent
    {
        public ItemUpgradeEvent(string distinctId) : base(distinctId)
        {
        }

        public override string EventName
        {
            get { return "Ability_Upgrade"; }
        }

        public string UnitMetaType
        {
            get; set;
        }

        public string UnitType
        {
            get; set;
        }

        public string AbilityCategoryType
        {
            get; set;
        }

        public string AbilityType
        {
            get; set;
        }

        public int AbilityLevel
        {
            get; set;
        }

        public string CurrencyType
        {
            get; set;
        }

        /// <summary>
        /// The price is an int here, so fractional prices cannot be stored.
        /// </summary>
        public int CurrencyPrice
        {
            get; set;
        }

        public string ItemParameter1
        {
            get; set;
        }

        public string ItemParameter2
        {
            get; set;
        }

        public string ItemParameter3
        {
            get; set;
        }

        /// <summary>
        /// Upgrade and balance slots are floats while item slots are strings, so a number bound for
        /// an item slot has to be formatted by the caller first.
        /// </summary>
        public float UpgradeParameter1
        {
            get; set;
        }

        public float UpgradeParameter2
        {
            get; set;
        }

        public float UpgradeParameter3
        {
            get; set;
        }

        public float BalanceParameter1
        {
            get; set;
        }

        public float BalanceParameter2
        {
            get; set;
        }

        public float BalanceParameter3
        {
            get; set;
        }
    }
}
