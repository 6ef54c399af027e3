/*
 * Captures a player's unit pick for a round as "Unit_Choose" on BaseRoundPlayerEvent: the chosen
 * unit and team, each of the two ability slots as type, level and a new flag, whether the choice
 * was automatic, and the options on offer. Every value is a settable property, so the caller fills
 * them after construction; anything skipped reads as null, false or 0.
 */
using Assets.Scripts.Analytics.Events.Base;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Analytics.Events
{
    [Skip]
    public class ChooseUnitEvent : BaseRoundPlayerEvent
    {
        public ChooseUnitEvent(string distinctId) : base(distinctId)
        {
        }

        public override string EventName
        {
            get { return "Unit_Choose"; }
        }

        public string UnitType
        {
            get; set;
        }

        public string Team
        {
            get; set;
        }

        public bool ChangedWeapon
        {
            get; set;
        }

        public string MainAbilityType
        {
            get; set;
        }

        public bool MainAbilityNew
        {
            get; set;
        }

        public int MainAbilityLevel
        {
            get; set;
        }

        public string SecondaryAbilityType
        {
            get; set;
        }

        public bool SecondaryAbilityNew
        {
            get; set;
        }

        public int SecondaryAbilityLevel
        {
            get; set;
        }

        public bool IsAutoSelect
        {
            get; set;
        }

        public int NumPlayUnitType
        {
            get; set;
        }

        /// <summary>
        /// Both availability lists are single strings, so any set of options has to be joined into
        /// one string by the caller.
        /// </summary>
        public string UnitsAvailable
        {
            get; set;
        }

        public string AbilitiesAvailable
        {
            get; set;
        }
    }
}
