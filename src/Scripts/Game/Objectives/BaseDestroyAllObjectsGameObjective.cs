/*
 * Shared base for objectives won by destroying a set of targets. Each target death decrements a
 * counter and removes the target from DestroyTargets. The death that brings the counter to zero
 * reports completion as step 1 of 1, then the subclass hook runs. On the client, once the local
 * unit spawns, each remaining target gets indicators if that unit is on the objective's side.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Managers;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Spectating;
using Assets.Scripts.Types;
using Assets.Scripts.UI;
using Assets.Scripts.Utils;
using Game.Data;
using UnityEngine;
using MideRel.Extensions;

namespace Assets.Scripts.Game.Objectives
{
	public abstract partial class BaseDestroyAllObjectsGameObjective<TDestroyType, TGameObjectiveData> : BaseGameObjective<TGameObjectiveData> 
		where TDestroyType : MonoBehaviour 
		where TGameObjectiveData : BaseGameObjectiveData
	{
		protected List<TDestroyType> DestroyTargets { get; private set; }
		
		private int _remainingTargets;
		
		protected override void SharedInternalInit()
		{
			base.SharedInternalInit();
			// Created before subclasses register targets, since their overrides call this base
			// method first.
			DestroyTargets = new List<TDestroyType>();
		}

		protected abstract void OnAllTargetsDestroyed();

		private void TargetOnDied(Damageable damageable)
		{
			_remainingTargets--;
			DestroyTargets.Remove(damageable.GetComponent<TDestroyType>());
			if (_remainingTargets != 0)
			{
				return;
			}

			CallObjectiveComplete(1, 1);
			OnAllTargetsDestroyed();
		}
		
		private void TryBindVisualTargetIndicator(Transform target, BaseUnit targetUnit)
		{
			// Because && binds tighter than ||, this returns when the unit is on the other side,
			// when there are no targets, or when not running as a client.
			if (ObjetiveSide == UnitMetaType.Monster && !targetUnit.Type.IsMonsterUnitType() || 
			    ObjetiveSide == UnitMetaType.Army && !targetUnit.Type.IsArmyUnitType() || 
			    Targets.IsNullOrEmpty() || !IsClient)
			{
				return;
			}

			if (OutOfScreenIndicatorManager.instance != null)
			{
				// Diamind Indicator
				OutOfScreenIndicatorManager.instance.BindToTarget(target);
			}

			if (targetUnit.VisualController != null && targetUnit.VisualController.WorldUiController != null)
			{
				// World space Indicator
				targetUnit.VisualController.WorldUiController.AddTarget(target);
			}
		}
		
		protected override void OnLocalUnitSpawnedOnClient()
		{
			base.OnLocalUnitSpawnedOnClient();

			if (Targets.IsNullOrEmpty())
			{
				return;
			}

			for (int i = 0; i < Targets.Count; i++)
			{
				var defensePointTransform = Targets[i];
				// Unity's == also treats destroyed objects as null, so targets that are already
				// gone are skipped.
				if (defensePointTransform == null)
				{
					continue;
				}

				TryBindVisualTargetIndicator(defensePointTransform, PlayerControllerClient.Me.Unit);
			}
		}
	}
}
