/*
 * Holds the values for one ability upgrade: cost, current level, progress toward the next level,
 * and the icon. All values are passed to the constructor, and the private setters make them
 * read-only from outside.
 */
using Assets.Scripts.Types;
using UnityEngine;

namespace Assets.Scripts.Lobby.Armory
{
    public class UpgradeAbilityData
    {
        public UpgradeAbilityData(int upgradeCost, AbilityType abilityType, int abilityLevel, int upgradeProgressCurrent, int upgradeProgressMax, Sprite abilityIcon)
        {
            UpgradeCost = upgradeCost;
            AbilityType = abilityType;
            AbilityLevel = abilityLevel;
            UpgradeProgressCurrent = upgradeProgressCurrent;
            UpgradeProgressMax = upgradeProgressMax;
            AbilityIcon = abilityIcon;
        }

        public int UpgradeCost { get; private set; }
        public int AbilityLevel { get; private set; }
        public int UpgradeProgressCurrent { get; private set; }
        public int UpgradeProgressMax { get; private set; }
        public AbilityType AbilityType { get; private set; }
        public Sprite AbilityIcon { get; private set; }
    }
}
