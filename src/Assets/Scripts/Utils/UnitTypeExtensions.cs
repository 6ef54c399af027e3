/*
 * Extension predicates that sort UnitType values into gameplay groups and map each type to a meta
 * type and a spectating type. Most groups are fixed lists. Army and mobile are defined by
 * exclusion, so any other enum value counts as army unless it is a minion or monster, and as
 * mobile unless it is Artillery.
 */
using Assets.Scripts.Spectating;
using Assets.Scripts.Types;
using Assets.Scripts.Units;

namespace Assets.Scripts.Utils
{
    public static class UnitTypeExtensions
    {
        public static bool IsArmyUnitType(this UnitType unitType)
        {
            // Army means neither minion nor monster, so Humvee and DummySoldier are army while
            // BugMinion and Bruiser are not.
            return !unitType.IsMinionUnitType() && !unitType.IsMonsterUnitType();
        }

        public static bool IsAirUnitType(this UnitType unitType)
        {
            return unitType == UnitType.JetFighter ||
                   unitType == UnitType.Helicopter ||
                   unitType == UnitType.DummyHelicopter;
        }

        public static bool IsMinionUnitType(this UnitType unitType)
        {
            return unitType == UnitType.BugMinion ||
                   unitType == UnitType.LootGoblin;
        }

        public static bool IsMonsterUnitType(this UnitType unitType)
        {
            // Includes DummyMonster, unlike UnitUtils.MonsterUnitTypes.
            switch (unitType)
            {
                case UnitType.Bruiser:
                case UnitType.Crawler:
                case UnitType.DummyMonster:
                case UnitType.Mechazoid:
                    return true;
                default:
                    return false;
            }
        }

        public static bool IsMobileUnitType(this UnitType unitType)
        {
            // Artillery is the only type treated as immobile.
            return unitType != UnitType.Artillery;
        }

        public static bool IsMountedUnitType(this UnitType unitType)
        {
            return unitType == UnitType.GatlingTurretGunner ||
                   unitType == UnitType.HumveeGunner;
        }

        public static bool IsTutorialUnitType(this UnitType unitType)
        {
            return unitType == UnitType.DummyMonster ||
                   unitType == UnitType.DummySoldier ||
                   unitType == UnitType.DummyHelicopter;
        }

        public static bool IsMechanicalUnitType(this UnitType unitType)
        {
            return unitType == UnitType.Artillery ||
                   unitType == UnitType.Helicopter ||
                   unitType == UnitType.Humvee ||
                   unitType == UnitType.JetFighter ||
                   unitType == UnitType.Mech ||
                   unitType == UnitType.DummyHelicopter;
        }

        public static bool CanBeSteppedOnByMonster(this UnitType unitType)
        {
            switch (unitType)
            {
                case UnitType.Soldier:
                case UnitType.Engineer:
                case UnitType.Medic:
                case UnitType.RpgSoldier:
                case UnitType.DummySoldier:
                    return true;
                default:
                    return false;
            }
        }

        public static bool IsStaticUnit(this UnitType unitType)
        {
            return unitType == UnitType.GatlingTurretGunner ||
                   unitType == UnitType.Artillery;
        }

        public static UnitMetaType GetMetaType(this UnitType unitType)
        {
            // Only the army test decides here, so minions map to Monster: BugMinion gives
            // UnitMetaType.Monster.
            return unitType.IsArmyUnitType() ? UnitMetaType.Army : UnitMetaType.Monster;
        }

        public static SpectatingType GetSpectatingType(this UnitType unitType)
        {
            // This test checks for monsters instead, so minions fall to Army: BugMinion gets the
            // Monster meta type but the Army spectating type.
            return unitType.IsMonsterUnitType() ? SpectatingType.Monster : SpectatingType.Army;
        }
    }
}
