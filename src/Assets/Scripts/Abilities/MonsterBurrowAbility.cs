/*
 * Sends a monster or minion under ground for a set time, then brings it back up with explosive
 * damage where it comes out. ActivateLogic adds timed modifiers for the burrow, the input lock,
 * the root while burrowing in and the speed bonus while under ground. On the first execution it
 * raises EnterBurrow and moves the unit's whole hierarchy to another layer. On the server it also
 * pauses a minion's behaviour tree, and a monster forces each live minion to burrow too.
 * InternalTick starts the ExitBurrowMode coroutine once entry and duration have passed, and this
 * is only done for non-minions on the server or the owning client. That coroutine pulls the
 * minions along, raises StartExitBurrow, waits out the tell, runs the server and client exit
 * steps, roots the unit and resets its layer.
 */
using System;
using Assets.Scripts.AI.Behaviors;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Types;
using BehaviorDesigner.Runtime;
using System.Collections;
using Assets.Scripts.Utils;
using CobraNewtonsoft.Json;
using UnityEngine;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Abilities
{
	[JsonObject(MemberSerialization.OptIn), Skip]
	public class MonsterBurrowAbility : BaseMonsterAbility
	{
		[Range(1, 15)]
		[JsonProperty]
		[SerializeField]
		[Tooltip("How long the monster will be burrowed under ground")]
		private float _burrowDuration = 3f;

		[Range(0, 1000)]
		[JsonProperty]
		[SerializeField]
		[Tooltip("Amount of explosive damage caused on exit")]
		private float _exitDamage = 10f;

		[Range(0, 30)]
		[JsonProperty]
		[SerializeField]
		[Tooltip("Radius of explosive damage on exit")]
		private float _exitDamageRadius = 15f;

		[JsonProperty]
		[SerializeField, Range(0, 5)]
		[Tooltip("How much time before exit to show a visual cue to all units of exit")]
		private float _tellTime = 1f;

		[JsonProperty]
		[Tooltip("How long does it take the monster to burrow (disables input during this time)")]
		[SerializeField, Range(0, 3)]
		private float _burrowEnterTime = 1f;

		[JsonProperty]
		[SerializeField, Range(0, 3)]
		[Tooltip("How long does it take the monster to exit burrow (disables input during this time)")]
		private float _burrowExitTime = 1f;

		[JsonProperty]
		[Tooltip("Movement speed bonus while burrowed (1 = no bonus, 2 = x2 speed)")]
		[SerializeField, Range(1, 3)]
		private float _burrowMovementSpeedModifier = 2f;

		/// <summary>
		/// BurrowDuration and BurrowEnterTime are exposed as read-only values.
		/// </summary>
		public float BurrowDuration => _burrowDuration;

		public float BurrowEnterTime => _burrowEnterTime;

		/// <summary>
		/// EnterBurrow is raised on the first execution. StartExitBurrow is raised when exit
		/// begins, before the tell. ExitBurrow is raised once per machine when the unit comes out.
		/// </summary>
		public event Action EnterBurrow;

		public event Action StartExitBurrow;

		public event Action ExitBurrow;

		private void OnDestroy()
		{
			// Subscribers are cleared so that destroyed listeners are not kept referenced.
			EnterBurrow = null;
			StartExitBurrow = null;
			ExitBurrow = null;
		}

		/// <summary>
		/// Raises EnterBurrow first, then moves the unit's whole hierarchy to the burrow layer.
		/// </summary>
		public void FirstExecutionSharedActivationLogic()
		{	
			EnterBurrow.SafeInvoke();
			OwningBaseUnit.gameObject.SetLayerRecursively(23);
		}

		protected override void ActivateLogic(bool isFirstExecution, PlayerInputCommandInput input)
		{
			// With the defaults (enter 1, duration 3, tell 1, exit 1), Burrow lasts 4s and the
			// ability lock lasts 6s, so it covers the whole exit sequence.
			OwningBaseUnit.TemporalStatModifiers.AddTemporalStatModifier(
				TemporalStatModifierType.Burrow, 
				_burrowEnterTime + _burrowDuration,
				1
			);

			OwningBaseUnit.TemporalStatModifiers.AddTemporalStatModifier(
				TemporalStatModifierType.AbilityInputLock,
				_burrowEnterTime + _burrowDuration + _tellTime + _burrowExitTime,
				1
			);
			
			// No movement during burrow
			OwningBaseUnit.TemporalStatModifiers.AddTemporalStatModifier(
				TemporalStatModifierType.Speed,
				_burrowEnterTime,
				0
			);
			// Movement bonus for burrow duration
			OwningBaseUnit.TemporalStatModifiers.AddTemporalStatModifier(
				TemporalStatModifierType.Speed,
				_burrowEnterTime + _burrowDuration,
				_burrowMovementSpeedModifier
			);

			// The enter effect and the modifiers above are applied on every execution. The steps
			// below run only on the first.
			TryPlayEnterEffect();

			if (!isFirstExecution)
			{
				return;
			}

			FirstExecutionSharedActivationLogic();
			ActivateLogicServer();
		}

		private void ActivateLogicServer()
		{
			if (!isServer)
			{
				return;
			}

			// The minion's tree is paused here and turned back on in ExitBurrowServer.
			if (OwningBaseUnit.Type.IsMinionUnitType())
			{
				// Stop behaviour tree to prevent collisions while in burrowed state
				OwningBaseUnit.GetComponent<BehaviorTree>().DisableBehavior(true);
			}

			if (OwnerMonster == null)
			{
				return;
			}

			// If main monster unit is beginning its burrow then all remaining minions also need to burrow
			foreach (var minion in OwnerMonster.Minions)
			{
				if (!minion.Damageable.IsAlive)
				{
					continue;
				}
				var minionBurrowAbility = minion.Abilities.GetAbility<MonsterBurrowAbility>();

				if (minionBurrowAbility == null)
				{
					continue;
				}

				minionBurrowAbility.ForceActivate();
			}
		}

		/// <summary>
		/// With this override, IsCurrentlyActive goes false as soon as exit starts, rather than
		/// once the unit is back up.
		/// </summary>
		protected override void SetupAbilityDeactivationCheck()
		{
			// Changed here so that removal from combat updates _isActive and allow monsters to teleport to players while burrowed.
			StartExitBurrow += () => { IsCurrentlyActive = false; };
		}

		public IEnumerator ExitBurrowMode(bool isFirstExecution)
		{
			// Minions are handled first so that they start their exit together with the monster.
			TryForceMinionsToExitBurrow(isFirstExecution);

			StartExitBurrow.SafeInvoke();
			yield return ShowMonsterExitTell();	
			
			// The owner can be destroyed during the tell wait, so it is checked again afterwards.
			if (OwningBaseUnit == null)
			{
				Debug.LogWarning("Tried to activate exit burrow on a destroyed base unit");
				yield break;
			}
			if (OwningBaseUnit.gameObject == null)
			{
				Debug.LogWarning("Tried to activate exit burrow on a base unit with a destroyed gameobject");
				yield break;
			}
			
			ExitBurrowServer();
			ExitBurrowClient(isFirstExecution);
            
			// Roots the unit for the exit time. Its layer then goes back to one chosen by unit
			// type.
			OwningBaseUnit.TemporalStatModifiers.AddTemporalStatModifier(
				TemporalStatModifierType.Speed,
				_burrowExitTime,
				0
			);
			OwningBaseUnit.gameObject.SetLayerRecursively(
				OwningBaseUnit.Type.IsMonsterUnitType() ? 8 : 24
			);
		}

		private void TryForceMinionsToExitBurrow(bool isFirstExecution)
		{
			if (OwningBaseUnit == null || OwningBaseUnit.gameObject == null || OwningBaseUnit == null)
			{
				Debug.LogError("Tried to ForceMinionsToExitBurrow but OwningBaseUnit is null or its gameObject is already destroyed");
				return;
			}

			// A minion running ExitBurrowMode returns here, so this cascade only goes one level
			// down from the monster.
			if (!OwningBaseUnit.Type.IsMonsterUnitType())
			{
				return;
			}

			if (OwnerMonster == null)
			{
				return;
			}
			if (OwnerMonster.Minions == null)
			{
				return;
			}

			for (var i = 0; i < OwnerMonster.Minions.Count; i++)
			{
				var baseMinion = OwnerMonster.Minions[i];
				if (baseMinion == null)
				{
					Debug.LogWarning("Tried to force exit burrow on null minion");
					continue;
				}

				if (baseMinion.Damageable.IsAlive == false)
				{
					Debug.LogWarning("Tried to force exit burrow on a minion with dead damageable");
					continue;
				}
				if (!OwningBaseUnit)
				{
					Debug.LogWarning("Tried to force exit burrow on a minion without an owning base unit");
					continue;
				}
			
				// Move to monster location so they all exit burrow on the same spot
				baseMinion.transform.position = OwningBaseUnit.transform.position;
			
				var burrowAbility = baseMinion.Abilities.GetAbility<MonsterBurrowAbility>();
				if (burrowAbility != null)
				{
					// The coroutine is started on the minion, so it runs on the minion's object.
					baseMinion.StartCoroutine(burrowAbility.ExitBurrowMode(isFirstExecution));
				}
			}
		}

		private IEnumerator ShowMonsterExitTell()
		{
			// If the tell time is zero or less, there is no root, no debris and no wait.
			if (_tellTime <= 0)
			{
				yield break;
			}

			OwningBaseUnit.TemporalStatModifiers.AddTemporalStatModifier(
				TemporalStatModifierType.Speed,
				_tellTime,
				0
			);

			// Debris is only shown on clients, and only for the monster itself.
			if (isClient && OwningBaseUnit.Type.IsMonsterUnitType() && EffectManager.Instance != null)
			{
				EffectManager.Instance.InstantiateAndPlayEffect(EffectType.Debris, OwningBaseUnit.transform.position, 1);
			}
			
			yield return new WaitForSeconds(_tellTime);
		}

		private void ExitBurrowServer()
		{
			// The unary checks use Unity's destroyed-object test.
			if (!this || !this.gameObject || !this.transform || !isServer) return;
			// If we're clientside, let it get invoked clientside else we'll invoke it twice
			if (!isClient)
			{
				ExitBurrow.SafeInvoke();
			}

			ApplyDamage();
			
			// The monster pulls its minions to its position again as it comes out.
			if (OwningBaseUnit.Type.IsMonsterUnitType())
			{
				foreach (var minion in OwnerMonster.Minions)
				{
					minion.transform.position = OwnerMonster.transform.position;
				}
			}

			if (OwningBaseUnit.Type.IsMinionUnitType())
			{
				var behaviorTree = OwningBaseUnit.GetComponent<ServerOnlyBehaviorTree>();
				if (behaviorTree)
				{
					behaviorTree.EnableBehavior();
				}
			}
		}

		private void ApplyDamage()
		{
			if (!isServer || OwningBaseUnit == null || (!isServer && isClient && OwningBaseUnit.IsMine)) 
			{
				return;
			}

			// Explosive damage uses _exitDamageRadius and _exitDamage, with the owner as the
			// damager.
			DamageManager.ApplyExplosiveDamage(this, OwningBaseUnit.transform.position, _exitDamageRadius, _exitDamage, 72950272, OwningBaseUnit);
		}

		/// <summary>
		/// ExitBurrowMode passes isFirstExecution here, so repeat executions come out without the
		/// trigger and effect.
		/// </summary>
		public void ExitBurrowClient(bool animate = true)
		{
			if (!isClient)
			{
				return;
			}

			// If we're clientside, invoke it as part of exit client call instead of the server call
			ExitBurrow.SafeInvoke();
			
			// The model object is set active before the exit animation is triggered.
			OwningBaseUnit.VisualController.Model.gameObject.SetActive(true);

			if (animate)
			{
				OwningBaseUnit.VisualController.ModelAnimator.SetTrigger(AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.BurrowExit]);
				TryPlayExitEffect();
			}
			// This stops coroutines started on this component only; minion coroutines run on the
			// minions themselves.
			StopAllCoroutines();
			if (!isServer)
			{
				ApplyDamage();
			}
		}

		private void TryPlayEnterEffect()
		{
			// Enter and exit effects play only on clients and never for minions.
			if (!isClient || OwningBaseUnit.Type.IsMinionUnitType())
			{
				return;
			}

			TryPlaySound(AbilitySoundType.StartLoop, 0);

			if (EffectManager.Instance != null)
			{
				EffectManager.Instance.SpawnNetworkedScaledEffect(
					EffectType.BurrowEnter,
					OwningBaseUnit.transform.position,
					1,
					true,
					OwningBaseUnit.transform.rotation);
			}
		}

		private void TryPlayExitEffect()
		{
			if (!isClient || OwningBaseUnit.Type.IsMinionUnitType())
			{
				return;
			}

			TryPlaySound(AbilitySoundType.EndLoop, 0);

			if (EffectManager.Instance != null)
			{
				EffectManager.Instance.SpawnNetworkedScaledEffect(
					EffectType.BurrowExit,
					OwningBaseUnit.transform.position,
					1,
					true,
					OwningBaseUnit.transform.rotation);
			}
		}

		protected override void InternalTick(bool isFirstExecution)
		{
			base.InternalTick(isFirstExecution);

			// The exit is only started by the server or by the client that owns the unit.
			if (!isServer && !OwningBaseUnit.IsMine)
				return;

			// Minions are forced to exit burrow early
			if (OwningBaseUnit.Type.IsMinionUnitType())
			{
				return;
			}

			// Exit begins once the active time passes entry plus duration, which is 4s with the
			// defaults.
			if (!DidActiveTimeJustPassed(_burrowEnterTime + _burrowDuration))
			{
				return;
			}

			StartCoroutine(ExitBurrowMode(isFirstExecution));
		}

	
		protected override void ActivateClientEffects(PlayerInputCommandInput input)
		{
			OwningBaseUnit.VisualController.ModelAnimator.SetTrigger(AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.BurrowEnter]);
		}
	}
}
