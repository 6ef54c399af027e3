/*
 * Base for abilities that act on every unit inside a physics cast shape, which comes from the
 * PhysicsCastData on the same object and is filtered by _affectedLayers. Clients only play a
 * one-shot sound. The server, on an input's first execution, runs the cast and passes each
 * BaseUnit it finds to the subclass through ActivateLogicOnUnitInRange.
 */
using Assets.Scripts.Data;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Types;
using Beebyte.Obfuscator;
using CobraNewtonsoft.Json;
using UnityEngine;

namespace Assets.Scripts.Abilities.Base
{
	[RequireComponent(typeof(PhysicsCastData))]
	[JsonObject(MemberSerialization.OptIn)]
	[Skip]
	public abstract class BaseAreaOfEffectAbility : BaseAbility
	{
		[SerializeField]
		[Tooltip("What collider layers are affected by the area of effect ability")]
		[JsonProperty]
		private LayerMask _affectedLayers;

		private PhysicsCastData _physicsCastData;

		protected PhysicsCastData PhysicsCastData
		{
			get
			{
				return _physicsCastData;
			}
		}

		protected override void Awake()
		{
			base.Awake();
			// Cached here, so PhysicsCastData reads null until Awake has run.
			_physicsCastData = GetComponent<PhysicsCastData>();
		}

		protected override void ActivateClientEffects(PlayerInputCommandInput input)
		{
			TryPlaySound(AbilitySoundType.OneShot);
		}

		protected override void ActivateLogic(bool isFirstExecution, PlayerInputCommandInput input)
		{
			if (!isServer || !isFirstExecution)
			{
				return;
			}

			//using the Physics Cast util method we can find all Colliders in the cast shape
			Collider[] colliders = null;

			// The cast runs inside LagCompensateAction for this input, and its result leaves the
			// callback through the captured local.
			LagCompensateAction(input, (b) =>
			{
				colliders = PhysicsCastingUtil.Cast(transform.position, transform.rotation, _physicsCastData, _affectedLayers);
			});

			if (colliders == null || colliders.Length == 0)
			{
				return;
			}

			//for each collider found by the Physics Cast
			foreach (Collider collider in colliders)
			{
				//check the collider has a BaseUnit
				var unit = collider.GetComponent<BaseUnit>();

				if (unit == null)
				{
					continue;
				}


				// A unit whose object holds several colliders in the cast is passed once per
				// collider.
				ActivateLogicOnUnitInRange(unit);
			}
		}

		protected abstract void ActivateLogicOnUnitInRange(BaseUnit unit);
	}
}
