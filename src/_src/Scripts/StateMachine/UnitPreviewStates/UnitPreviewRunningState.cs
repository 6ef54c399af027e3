/*
 * Running state for the unit preview. On server entry it asks the local player's server controller
 * to spawn the previewed unit with its chosen abilities, and it starts a coroutine that spawns
 * waves of training dummies. Once the unit spawns it is made invulnerable, and each ability
 * registered on it has a long cooldown capped. Live dummies are tracked in a list, and when the
 * last one dies a new wave begins. On the client, entering activates the game UI and hides the
 * loading screen.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Abilities;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.StateMachine.Base;
using Assets.Scripts.Types;
using Assets.Scripts.UI.Lobby;
using Assets.Scripts.Utils;
using UnityEngine;
using UnityEngine.Networking;
using World;

namespace Assets.Scripts.StateMachine.UnitPreviewStates
{
	public class UnitPreviewRunningState : BaseRunningState
	{
		[SerializeField]
		[Range(0f, 10f)]
		[Tooltip("The maximum time we try to set the cooldown for all abilities")]
		private float _maxAbilityCooldownTime = 5f;

		[Range(1f, 10f)]
		[SerializeField]
		[Tooltip("The amount of training targets per wave")]
		private int _trainingTargetsAmount = 5;

		[SerializeField]
		[Range(0f, 2f)]
		[Tooltip("Delay between spawn of each training target")]
		private float _spawnDelay = 0.2f;

		[SerializeField]
		[Tooltip("Army target dummy HP")]
		[Range(5f, 50f)]
		private float _armyTargetDummyHealth = 25f;

		[Tooltip("Monster target army HP")]
		[Range(1f, 10f)]
		[SerializeField]
		private float _monsterTargetDummyHealth = 5f;

		/// <summary>
		/// Holds the dummies that are still alive; their death handlers remove them, and each wave
		/// adds new ones.
		/// </summary>
		private readonly List<TrainingTarget> _trainingTargets = new List<TrainingTarget>();

		protected override void OnServerEnter()
		{
			PlayerControllerClient.Me.ServerController.SpawnUnit(new UnitEquippedItems(UnitPreviewManager.UnitToTest, UnitPreviewManager.AbilitiesToTest)).Done(OnUnitSpawned);
			StartCoroutine(SpawnDummyTargets());
		}

		private IEnumerator SpawnDummyTargets()
		{
			// Each dummy waits _spawnDelay before it appears, so a wave of 5 at 0.2 s takes one
			// second. A dummy's health depends on whether the previewed unit is a monster type.
			for (int i = 0; i < _trainingTargetsAmount; i++)
			{
				yield return new WaitForSeconds(_spawnDelay);
				TrainingTarget trainingTarget = UnitPreviewManager.SpawnTrainingTarget(UnitPreviewManager.UnitToTest, UnitTypeExtensions.IsMonsterUnitType(UnitPreviewManager.UnitToTest) ? _monsterTargetDummyHealth : _armyTargetDummyHealth);
				_trainingTargets.Add(trainingTarget);
				trainingTarget.Damageable.Died += delegate
				{
					_trainingTargets.Remove(trainingTarget);
					// The list is empty only once every tracked dummy has died, and that starts
					// the next wave.
					if (_trainingTargets.Count <= 0)
					{
						StartCoroutine(SpawnDummyTargets());
					}
				};
			}
		}

		private void OnUnitSpawned(BaseUnit unit)
		{
			unit.Damageable.SetInvulnerability(isInvulnerable: true);
			unit.Abilities.AbilityRegisteredHandler(OnAbilityRegistered);
		}

		private void OnAbilityRegistered(BaseAbility ability, int i)
		{
			// Only cooldowns above the cap change. A composite duration ability gets its own
			// duration as the cooldown, and any other ability gets the cap, so 12 s becomes 5 s.
			// The cooldown is then reset.
			if (ability.Cooldown.CooldownTime > _maxAbilityCooldownTime)
			{
				if (ability is CompositeDurationAbility compositeDurationAbility)
				{
					compositeDurationAbility.Cooldown.CooldownTime = compositeDurationAbility.AbilityDuration;
				}
				else
				{
					ability.Cooldown.CooldownTime = _maxAbilityCooldownTime;
				}
				ability.Cooldown.Reset();
			}
		}

		protected override void OnServerExit()
		{
		}

		protected override void OnClientEnter()
		{
			MonoSingleton<GameUIManager>.instance.SetActive(true);
			MonoSingleton<GameUIManager>.instance.HideLoading();
		}

		protected override void OnClientExit()
		{
		}

		private void UNetVersion()
		{
		}

		public override bool OnSerialize(NetworkWriter writer, bool forceAll)
		{
			bool result = default(bool);
			bool flag = base.OnSerialize(writer, forceAll);
			return result || flag;
		}

		public override void OnDeserialize(NetworkReader reader, bool initialState)
		{
			base.OnDeserialize(reader, initialState);
		}
	}
}
