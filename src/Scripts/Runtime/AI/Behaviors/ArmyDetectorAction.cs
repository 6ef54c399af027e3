/*
 * Behaviour tree action that, at most once per CheckInterval seconds, rebuilds the shared target
 * list. It gathers army units, spawnables on layer 9 and hero buildings on layer 19, keeping only
 * live damageables and, when GroundOnly is set, only non-air units. Each entry records its
 * horizontal distance from this agent, and the list is sorted nearest first, which lets
 * AiTools.FindNearestEnemy take the first live entry. The task keeps running while targets exist
 * and fails on a check that finds none.
 */
using Assets.Scripts.AI.Behaviors;
using Assets.Scripts.Managers;
using Assets.Scripts.Utils;
using BehaviorDesigner.Runtime.Tasks;
using System.Collections.Generic;
using UnityEngine;

public class ArmyDetectorAction : Action
{
    public SharedUnitData UnitData;
    public BehaviorDesigner.Runtime.SharedBool GroundOnly;
    public BehaviorDesigner.Runtime.SharedFloat CheckInterval;
    private float _lastTimeChecked;

    public override void OnAwake()
    {
        // Starts the timer at wake time, so the first rebuild happens only after one full
        // interval. For example, an interval of 0.5 and a wake at 10.0 give a first check at 10.5.
        _lastTimeChecked = Time.time;
    }

    public override TaskStatus OnUpdate()
    {
        if (Time.time - _lastTimeChecked < CheckInterval.Value)
            return TaskStatus.Running;

        _lastTimeChecked = Time.time;

        // The same list instance is cleared and handed to the shared variable on every check,
        // before it is filled and sorted.
        data.Clear();
        UnitData.SetValue(data);
        PopulateUnitData();
        if (data.Count == 0)
        {
            return TaskStatus.Failure;
        }
        data.Sort(Comparison);

        return TaskStatus.Running;
    }


    private readonly List<Assets.Scripts.AI.Behaviors.UnitData> data = new List<Assets.Scripts.AI.Behaviors.UnitData>();

    private void PopulateUnitData()
    {
        TryAddArmyUnits();
        TryAddArmyUnitsLayerSpawnables();
        TryAddHeroBuildings();
    }
    private void TryAddHeroBuildings()
    {
        for (int i = 0; i < NetworkedBuildingManager.Instance.HeroBuildings.Count; i++)
        {
            var unit = NetworkedBuildingManager.Instance.HeroBuildings[i];
            if (unit.gameObject != null && unit.gameObject && unit.gameObject.layer == 19)
            {
                AddDamageableIfViable(unit.Damageable, data);
            }
        }
    }

    private void TryAddDefensePoints()
    {
        for (int i = 0; i < NetworkedBuildingManager.Instance.DefensePoints.Count; i++)
        {
            var unit = NetworkedBuildingManager.Instance.DefensePoints[i];
            if (unit.gameObject != null && unit.gameObject && unit.gameObject.layer == 25)
            {
                AddDamageableIfViable(unit.Damageable, data);
            }
        }
    }

    private void TryAddArmyUnitsLayerSpawnables()
    {
        for (int i = 0; i < UnitManager.Spawnables.Count; i++)
        {
            var unit = UnitManager.Spawnables[i];
            if (unit.gameObject != null && unit.gameObject && unit.gameObject.layer == 9)
            {
                AddDamageableIfViable(unit.Damageable, data);
            }
        }
    }

    private void TryAddArmyUnits()
    {
        for (int i = 0; i < UnitManager.ArmyUnits.Count; i++)
        {
            var unit = UnitManager.ArmyUnits[i];
            AddDamageableIfViable(unit.Damageable, data);
        }
    }


    private void AddDamageableIfViable(Damageable damageable, List<Assets.Scripts.AI.Behaviors.UnitData> unitList)
    {
        if (damageable == null || damageable.gameObject == null || !damageable.IsAlive)
            return;
        if (GroundOnly.Value && damageable.BaseUnit != null && damageable.BaseUnit.Type.IsAirUnitType())
            return;

        // Distance ignores height because y is zeroed, so a unit directly above the agent counts
        // as distance 0.
        Vector3 distVec = damageable.transform.position - transform.position;
        distVec.y = 0;
        unitList.Add(new Assets.Scripts.AI.Behaviors.UnitData(distVec.magnitude, damageable));
    }

    /// <summary>
    /// Orders entries by ascending distance for List.Sort.
    /// </summary>
    private int Comparison(Assets.Scripts.AI.Behaviors.UnitData unitData, Assets.Scripts.AI.Behaviors.UnitData data)
    {
        return unitData.Distance.CompareTo(data.Distance);
    }
}
