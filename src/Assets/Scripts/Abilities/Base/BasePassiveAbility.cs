/*
 * Base for passive abilities; Awake takes the owner from the BaseUnit on the hierarchy root, and
 * the owner is null if the root has none.
 */
using UnityEngine;

namespace Assets.Scripts.Abilities
{
	public abstract class BasePassiveAbility : MonoBehaviour
	{
		protected BaseUnit OwningBaseUnit { get; private set; }

		protected virtual void Awake()
		{
			OwningBaseUnit = transform.root.GetComponent<BaseUnit>();
		}
	}
}
