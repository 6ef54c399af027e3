/*
 * Defense-point version of the destroy-all objective. Shared init registers every DefensePoint in
 * the scene as a target, or none if the scene has none. When the last one falls, a client switches
 * to spectating the monster target.
 */
using System;
using Assets.Scripts.Spectating;
using Assets.Scripts.Types;
using Game.Data;
using MideRel.Extensions;
using UnityEngine;

namespace Assets.Scripts.Game.Objectives
{
	public class DestroyDefensePointGameObjective : BaseDestroyAllObjectsGameObjective<DefensePoint, DestroyDefensePointObjectiveData>
	{
		public override void SetupGameObjectiveData(BaseGameObjectiveData gameObjectiveData)
		{
			GameObjectiveData = gameObjectiveData as DestroyDefensePointObjectiveData;
		}

		protected override void SharedInternalInit()
		{
			base.SharedInternalInit();
			 TryRegisterActiveDefensePoints();
		}

		private void TryRegisterActiveDefensePoints()
		{
			DefensePoint[] defensePoints = UnityEngine.Object.FindObjectsOfType<DefensePoint>();
			if (defensePoints.IsNullOrEmpty())
			{
				return;
			}
			
			foreach (DefensePoint defensePoint in defensePoints)
			{
				RegisterTarget(defensePoint);
			}
		}

		protected override void OnAllTargetsDestroyed()
		{
			if (IsClient)
			{
				// Only clients change the camera; completion itself is reported by the base class.
				SpectatingManager.Start(SpectatingType.MonsterTarget);
			}
		}
	}
}
