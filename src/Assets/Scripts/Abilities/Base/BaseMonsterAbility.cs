/*
 * Base for abilities placed on monsters. Start resolves OwnerMonster from the owning unit, leaves
 * it null for minion-type owners, and removes this component when a non-minion owner is not a
 * BaseMonster.
 */
using Assets.Scripts.Utils;
using Beebyte.Obfuscator;
using CobraNewtonsoft.Json;
using UnityEngine;

namespace Assets.Scripts.Abilities
{
	[JsonObject(MemberSerialization.OptIn)]
	[Skip]
	public abstract class BaseMonsterAbility : BaseAbility
	{
		protected BaseMonster OwnerMonster { get; private set; }

		protected override void Start()
		{
			base.Start();

			if (OwningBaseUnit == null)
			{
				Debug.LogErrorFormat("Ability {0} with null owning base unit!", name);
				return;
			}

			// Minion-owned abilities keep OwnerMonster null, so subclasses must allow for that.
			if (OwningBaseUnit.Type.IsMinionUnitType())
			{
				return;
			}

			OwnerMonster = OwningBaseUnit as BaseMonster;
			if (OwnerMonster == null)
			{
				Debug.LogWarning("BaseMonsterAbility expects to be placed on a monster!", gameObject);
				Destroy(this);
				return;
			}
		}
	}
}
