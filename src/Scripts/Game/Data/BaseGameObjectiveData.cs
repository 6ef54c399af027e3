/*
 * Objective settings assets that can also be written as JSON. With MemberSerialization.OptIn only
 * members marked JsonProperty are written, so the two objective types without fields carry no
 * data. Each subclass reports its GameObjectiveType, and the city type holds one destruction
 * fraction per completion step plus a destruction value for each kind of building.
 */
using System;
using System.Collections.Generic;
using CobraNewtonsoft.Json;
using Game.Types;
using Types;
using UnityEngine;

namespace Game.Data
{
	[JsonObject(MemberSerialization.OptIn)]
	public abstract class BaseGameObjectiveData : ScriptableObject
	{
		/// <summary>
		/// <see cref="GameObjectiveType"/>
		/// </summary>
		public abstract GameObjectiveType Type { get; }
	}

	[JsonObject(MemberSerialization.OptIn)]
	public class DestroyCityObjectiveData : BaseGameObjectiveData
	{
		[SerializeField, Range(0f, 1f), JsonProperty, Tooltip("The destruction percentage required for all completion steps")]
		private float[] _destructionPercentages;
		
		[JsonProperty, HideInInspector]
		public List<DestructionValueData> DestructionValueDataList;

		public float[] DestructionPercentage { get { return _destructionPercentages; } }
		public override GameObjectiveType Type { get { return GameObjectiveType.DestroyCity; } }
	}

	public class DestroyDefensePointObjectiveData : BaseGameObjectiveData
	{
		public override GameObjectiveType Type { get { return GameObjectiveType.DestroyDefensePoint; } }
	}

	public class DestroyMonstersObjectiveData : BaseGameObjectiveData
	{
		public override GameObjectiveType Type { get { return GameObjectiveType.KillAllMonsters; } }
	}

	[Beebyte.Obfuscator.Skip, JsonObject(MemberSerialization.OptIn), Serializable]
	public class DestructionValueData
	{
		[JsonProperty]
		public DestructionValueType Type;
		
		[JsonProperty]
		public float Value;
		
		[JsonProperty]
		public float Percentage;
	}
}
