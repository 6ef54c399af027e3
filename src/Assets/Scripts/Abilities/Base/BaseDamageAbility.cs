/*
 * Base for abilities that deal damage, holding a serialized DynamicDamageAmount and exposing its
 * calculated value.
 */
using Assets.Scripts.Abilities;
using Assets.Scripts.Data;
using Beebyte.Obfuscator;
using CobraNewtonsoft.Json;
using UnityEngine;

[JsonObject(MemberSerialization.OptIn)]
[Skip]
public abstract class BaseDamageAbility : BaseAbility
{
	[SerializeField]
	[JsonProperty]
	[Tooltip("Dynamic damage amount the ability causes")]
	private DynamicDamageAmount _dynamicDamageAmount;

	public DynamicDamageAmount DynamicDamageAmount
	{
		get
		{
			return _dynamicDamageAmount;
		}
	}

	/// <summary>
	/// Virtual so a subclass can compute damage differently; by default it reads CalculatedDamage.
	/// </summary>
	public virtual float Damage
	{
		get
		{
			return _dynamicDamageAmount.CalculatedDamage;
		}
	}
}
