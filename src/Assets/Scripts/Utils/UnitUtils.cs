/*
 * Searches the unit manager's lists for units within a radius of a point, filtered either by a
 * list of types or to monsters that are not burrowed.
 */
using System.Collections.Generic;
using Assets.Scripts.Managers;
using Assets.Scripts.Units;
using UnityEngine;

public static class UnitUtils
{
    /// <summary>
    /// Lists three monster types and leaves out DummyMonster.
    /// </summary>
    public static readonly List<UnitType> MonsterUnitTypes = new List<UnitType>
    {
        UnitType.Bruiser,
        UnitType.Crawler,
        UnitType.Mechazoid
    };

    public static List<BaseUnit> GetUnitsOfTypeInRadius(Vector3 centerPoint, float radius, List<UnitType> unitTypes)
    {
        return UnitManager.AllUnits.FindAll(unit =>
            unitTypes.Contains(unit.Type) &&
            (unit.transform.position - centerPoint).magnitude <= radius);
    }

    public static List<BaseUnit> GetMonstersInRadius(Vector3 centerPoint, float radius)
    {
        // The distance limit is inclusive. The cast assumes every entry in MonsterUnits is a
        // BaseMonster.
        return UnitManager.MonsterUnits.FindAll(unit =>
            unit != null &&
            (unit.transform.position - centerPoint).magnitude <= radius &&
            !(unit as BaseMonster).IsBurrowed);
    }
}
