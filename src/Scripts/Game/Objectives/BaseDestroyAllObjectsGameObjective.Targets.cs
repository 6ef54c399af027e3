using System.Collections.ObjectModel;
using System.Linq;
using Assets.Scripts.Player.Controller;
using UnityEngine;

namespace Assets.Scripts.Game.Objectives
{
	// The targets half of BaseDestroyAllObjectsGameObjective: registering what must be destroyed, and keeping
	// Targets and ActiveTarget on the ones still standing.
	public abstract partial class BaseDestroyAllObjectsGameObjective<TDestroyType, TGameObjectiveData>
	{
		protected void RegisterTarget(TDestroyType target)
		{
			if (target == null || DestroyTargets.Contains(target))
			{
				return;
			}

			var damageable = target.GetComponent<Damageable>();
			if (damageable == null || !damageable.IsAlive)
			{
				return;
			}

			DestroyTargets.Add(target);
			_remainingTargets++;
			damageable.Died += TargetOnDied;
			damageable.Died += UpdateTargetsOnDied;
			UpdateTargets();

			if (IsClient && PlayerControllerClient.Me != null && PlayerControllerClient.Me.Unit != null)
			{
				TryBindVisualTargetIndicator(target.transform, PlayerControllerClient.Me.Unit);
			}
		}

		protected override void SharedInternalDispose()
		{
			base.SharedInternalDispose();

			foreach (var target in DestroyTargets)
			{
				var damageable = target == null ? null : target.GetComponent<Damageable>();
				if (damageable != null)
				{
					damageable.Died -= TargetOnDied;
					damageable.Died -= UpdateTargetsOnDied;
				}
			}

			DestroyTargets.Clear();
			_remainingTargets = 0;
			UpdateTargets();
		}

		private void UpdateTargetsOnDied(Damageable damageable)
		{
			damageable.Died -= TargetOnDied;
			damageable.Died -= UpdateTargetsOnDied;
			UpdateTargets();
		}

		private void UpdateTargets()
		{
			Targets = new ReadOnlyCollection<Transform>(DestroyTargets.Where(target => target != null).Select(target => target.transform).ToList());
			ActiveTarget = Targets.Count > 0 ? Targets[0] : null;
		}
	}
}
