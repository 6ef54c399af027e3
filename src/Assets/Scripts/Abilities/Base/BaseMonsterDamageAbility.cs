/*
 * Monster ability base that adds a damage value, read from the serialized DynamicDamageAmount's
 * CalculatedDamage; unlike BaseDamageAbility.Damage, this property is not virtual.
 */
using Assets.Scripts.Data;
using Beebyte.Obfuscator;
using CobraNewtonsoft.Json;
using UnityEngine;

namespace Assets.Scripts.Abilities
{
	[JsonObject(MemberSerialization.OptIn)]
	[Skip]
	public abstract class BaseMonsterDamageAbility : BaseMonsterAbility
	{
		[Tooltip("Dynamic damage amount the ability causes")]
		[JsonProperty]
		[SerializeField]
		private DynamicDamageAmount _dynamicDamageAmount;

		public float Damage
		{
			get
			{
				return _dynamicDamageAmount.CalculatedDamage;
			}
		}
	}
}
