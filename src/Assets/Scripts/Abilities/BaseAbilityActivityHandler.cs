/*
 * Base for components that react when a BaseAbility on the same object is activated. Start checks
 * for that ability and for a BaseUnit above this object, and destroys this component if either is
 * missing. Otherwise it subscribes AbilityActivated to the ability's Activated event.
 */
using MideRel.Extensions;
using UnityEngine;

namespace Assets.Scripts.Abilities
{
	public abstract class BaseAbilityActivityHandler : MonoBehaviour, IAbilityActivityHandler
	{
		protected BaseUnit Unit;

		private void Start()
		{
			var baseAbility = GetComponent<BaseAbility>();
			if (baseAbility == null)
			{
				Debug.LogWarning("BaseAbilityActivityHandler with no attached ability. Destroying.", gameObject);
				Destroy(this);
				return;
			}

			if (transform.root == null)
			{
				Debug.LogWarning("BaseAbilityActivityHandler expects to be nested under a BaseUnit.", gameObject);
				Destroy(this);
				return;
			}

			Unit = transform.GetComponentInParents<BaseUnit>();
			if (Unit == null)
			{
				Debug.LogWarning("BaseAbilityActivityHandler is nested, but not under a BaseUnit.", gameObject);
				Destroy(this);
				return;
			}

			// Subscription happens only after every check passes, so a destroyed handler is never
			// subscribed.
			baseAbility.Activated += AbilityActivated;
		}

		public abstract void AbilityActivated();
	}
}
