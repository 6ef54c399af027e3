/*
 * Keeps separate ordered lists of army and monster spawn points and answers spawn-position queries
 * from them. Each add or remove updates the matching list and then reorders it by the spawn's
 * logic type: sorted by x position, shuffled, or left as is. Position lookups take the first
 * available spawn in that order, so the ordering decides which point is used first.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.UnitSpawn;
using Assets.Scripts.Utils;
using MideRel.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SegmentUnitSpawnManager : BaseUnitSpawnManager
{
    /// <summary>
    /// Army spawns in the order left by the last reorganize; the sort and shuffle helpers replace
    /// this list instead of mutating it.
    /// </summary>
    List<BaseUnitSpawn> _armyUnitSpawns;
    List<BaseUnitSpawn> _monsterUnitSpawns;

    protected override void InternalInit()
    {
        // Add, remove and lookups use both lists without null checks, so this must run before any
        // of them.
        _armyUnitSpawns = new List<BaseUnitSpawn>();
        _monsterUnitSpawns = new List<BaseUnitSpawn>();
    }

    protected override void InternalOnDestroy()
    {
    }

    public override void AddUnitSpawn(BaseUnitSpawn baseUnitSpawn)
    {
        switch (baseUnitSpawn.UnitMetaType)
        {
            case Assets.Scripts.Types.UnitMetaType.Army:
                _armyUnitSpawns.Add(baseUnitSpawn);
                // The whole list is reordered using the logic type of the spawn just added, so
                // with mixed logic types the last added one decides.
                ReorganizeSpawns(ref _armyUnitSpawns, baseUnitSpawn.UnitSpawnLogicType);
                break;
        }

        // Spawns of any other meta type are not stored.
        if (baseUnitSpawn.UnitMetaType == Assets.Scripts.Types.UnitMetaType.Monster)
        {
            _monsterUnitSpawns.Add(baseUnitSpawn);
            ReorganizeSpawns(ref _monsterUnitSpawns, baseUnitSpawn.UnitSpawnLogicType);
        }
    }

    public override void RemoveUnitSpawn(BaseUnitSpawn baseUnitSpawn)
    {
        switch (baseUnitSpawn.UnitMetaType)
        {
            case Assets.Scripts.Types.UnitMetaType.Army:
                _armyUnitSpawns.Remove(baseUnitSpawn);
                // Removal reorders too, using the removed spawn's logic type.
                ReorganizeSpawns(ref _armyUnitSpawns, baseUnitSpawn.UnitSpawnLogicType);
                break;
        }

        if (baseUnitSpawn.UnitMetaType == Assets.Scripts.Types.UnitMetaType.Monster)
        {
            _monsterUnitSpawns.Remove(baseUnitSpawn);
            ReorganizeSpawns(ref _monsterUnitSpawns, baseUnitSpawn.UnitSpawnLogicType);
        }

        base.RemoveUnitSpawn(baseUnitSpawn);
    }

    /// <summary>
    /// Passed by ref so the helpers can assign a new list to the field; any logic type other than
    /// these three throws.
    /// </summary>
    void ReorganizeSpawns(ref List<BaseUnitSpawn> baseUnitSpawns, Types.UnitSpawnLogicType unitSpawnLogicType)
    {
        switch (unitSpawnLogicType)
        {
            case Types.UnitSpawnLogicType.None:
                break;
            case Types.UnitSpawnLogicType.LeftToRight:
                InternalSortSpawnsFromLeftToRight(ref baseUnitSpawns);
                break;
            case Types.UnitSpawnLogicType.Shuffle:
                InternalShuffleSpawns(ref baseUnitSpawns);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    void InternalShuffleSpawns(ref List<BaseUnitSpawn> baseUnitSpawns)
    {
        if (baseUnitSpawns.IsNullOrEmpty())
        {
            return;
        }

        var shuffledList = baseUnitSpawns.RandomShuffle() as List<BaseUnitSpawn>;
        baseUnitSpawns = shuffledList;
    }

    void InternalSortSpawnsFromLeftToRight(ref List<BaseUnitSpawn> baseUnitSpawns)
    {
        if (baseUnitSpawns.IsNullOrEmpty())
        {
            return;
        }

        // Ascending x, so spawns at x = 5, -2, 3 become -2, 3, 5 and the leftmost is tried first.
        var orderedList = baseUnitSpawns.OrderBy(unitSpawn => unitSpawn.transform.position.x).ToList();
        baseUnitSpawns = orderedList;
    }

    public override Vector3 GetSpawnPosition(Assets.Scripts.Units.UnitType unitType, Vector3? predefinedPosition)
    {
        // A caller-supplied position always takes precedence over spawn points.
        if (predefinedPosition.HasValue)
        {
            return predefinedPosition.Value;
        }

        BaseUnitSpawn unitSpawn = GetUnitSpawn(unitType);
        if (unitSpawn != null)
        {
            return unitSpawn.GetSpawnPosition();
        }

        Debug.LogErrorFormat("No valid spawn position was found for: {0}", unitType);
        // Logs and returns the origin when no spawn is available, so callers never get null here.
        return Vector3.zero;
    }

    BaseUnitSpawn GetUnitSpawn(Assets.Scripts.Units.UnitType unitType)
    {
        // Monster unit types read the monster list; every other type reads the army list.
        List<BaseUnitSpawn> unitSpawns = unitType.IsMonsterUnitType() ? _monsterUnitSpawns : _armyUnitSpawns;
        BaseUnitSpawn baseUnitSpawn = unitSpawns.FirstOrDefault(spawnPoint => spawnPoint.IsSpawnAvailable);
        return baseUnitSpawn;
    }

    public override Vector3? TryGetSpawnCenterPosition(Assets.Scripts.Units.UnitType unitType)
    {
        // Unlike GetUnitSpawn, this ignores availability; an empty list yields null.
        BaseUnitSpawn baseUnitSpawn = unitType.IsMonsterUnitType() ? _monsterUnitSpawns.FirstOrDefault() : _armyUnitSpawns.FirstOrDefault();
        if (baseUnitSpawn == null)
        {
            return null;
        }

        return baseUnitSpawn.Center;
    }
}
