/*
 * UnitData pairs a detected Damageable with its distance from the observer. SharedUnitData shares
 * a list of them between tasks, and assigning a list wraps that same list.
 */
using System;
using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using UnityEngine;

namespace Assets.Scripts.AI.Behaviors
{
	[Serializable]
	public class UnitData
	{
		public float Distance;
		public Damageable Unit;

		public UnitData(float distance, Damageable unit)
		{
			Distance = distance;
			Unit = unit;
		}
	}

	[Serializable]
	public class SharedUnitData : SharedVariable<List<UnitData>>
	{
		public static implicit operator SharedUnitData(List<UnitData> value)
		{
			var sharedUnitData = new SharedUnitData();
			sharedUnitData.Value = value;
			return sharedUnitData;
		}
	}
}
