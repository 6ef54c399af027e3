/*
 * Periodically rebuilds two lists of monsters, each entry holding the flat distance from this
 * unit, and sorts them nearest first. It scans at most once per CheckInterval seconds and every
 * path returns Running, so it keeps sampling for as long as the branch runs. The list built with
 * the false flag also drives LastNearestEnemyDistance, which latches the nearest distance when
 * first seen and goes back to -1 when that list empties.
 */
using Assets.Scripts.AI.Behaviors;
using Assets.Scripts.Utils;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using System.Collections.Generic;
using UnityEngine;

public class MonsterDetectorAction : Action
{
    public SharedUnitData UnitData;
    public SharedUnitData HiddenUnitData;
    public SharedFloat LastNearestEnemyDistance;

    public SharedBool DontDetectMinions;

    public SharedFloat CheckInterval;

    private readonly List<UnitData> _data = new List<UnitData>();
    private readonly List<UnitData> hiddenData = new List<UnitData>();
    private const float DEFAULT = -1f;
	private float _lastTimeChecked;
	public override void OnAwake()
	{
        // Starting the clock here means the first scan waits a full interval.
        _lastTimeChecked = Time.time;
	}

	public override TaskStatus OnUpdate()
	{
		if (Time.time - _lastTimeChecked < CheckInterval.Value)
		{
			return TaskStatus.Running;
		}
		_lastTimeChecked = Time.time;

		List<BaseMonster> monsterList = MonsterSpawnManager.Instance.GetDeadOrAliveMonsters(true);
		_data.Clear();
		// Both lists are cleared and published before filling, so a null or empty monster list
		// leaves both published empty.
		UnitData.SetValue(_data);

		hiddenData.Clear();
		HiddenUnitData.SetValue(hiddenData);

		if (monsterList == null || monsterList.Count == 0)
			return TaskStatus.Running;

		var list = DontDetectMinions.Value ? AiTools.GetAllMonsters(monsterList, true) : AiTools.GetAllMonstersAndMinions(monsterList, true);
		for (int i = 0; i < list.Count; i++)
		{
			var unit = list[i];

			var direction = unit.transform.position - transform.position;
			// Height is dropped; a monster 3 above and 4 across records a distance of 4.
			direction.y = 0f;
			_data.Add(new UnitData(direction.magnitude, unit.Damageable));
		}

		var listOfHiddenUnits = DontDetectMinions.Value ? AiTools.GetAllMonsters(monsterList, false) : AiTools.GetAllMonstersAndMinions(monsterList, false);
		for (int i = 0; i < listOfHiddenUnits.Count; i++)
		{
			var listOfHiddenUnit = listOfHiddenUnits[i];

			var direction = listOfHiddenUnit.transform.position - transform.position;
			direction.y = 0f;
			hiddenData.Add(new UnitData(direction.magnitude, listOfHiddenUnit.Damageable));
		}

	    if (hiddenData.Count > 0)
	    {
	        hiddenData.Sort(Comparison);
	        // The value is only set while it is unset (-1), so later scans keep the first recorded
	        // distance.
	        if (LastNearestEnemyDistance.Value == DEFAULT)
	        {
	            LastNearestEnemyDistance.SetValue(hiddenData[0].Distance);
	        }
	    }
	    else
	    {
            if (LastNearestEnemyDistance.Value != DEFAULT)
                LastNearestEnemyDistance.SetValue(DEFAULT);
	    }
	    
        if (_data.Count == 0)
            return TaskStatus.Running;

        _data.Sort(Comparison);
		return TaskStatus.Running;
	}

    private int Comparison(UnitData unitData, UnitData data)
    {
        return unitData.Distance.CompareTo(data.Distance);
    }
}
