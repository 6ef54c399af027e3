/*
 * Keeps objective points ordered by Index and hands them out one at a time as promises.
 * RegisterPoint adds a point and re-sorts the list, so its head is always the lowest Index.
 * ActivateNextPoint activates that head, waits for its ObjectivePointReached event, then removes
 * it and resolves. A point stays in the list until it is reached, so a second call before then
 * activates the same point again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Utils;
using Assets.Scripts.World;
using MideRel;
using MideRel.Extensions;
using RSG;

namespace Assets.Scripts.Managers
{
	public class ObjectivePointsManager : MonoSingleton<ObjectivePointsManager>
	{
		public event Action<ObjectivePoint> ObjectivePointRegistered;

		private List<ObjectivePoint> _availableObjectivePoints = new List<ObjectivePoint>();
		public List<ObjectivePoint> AvailableObjectivePoints { get { return _availableObjectivePoints; } }

		protected override void InternalInit()
		{
		}

		protected override void InternalOnDestroy()
		{
		}

		public void RegisterPoint(ObjectivePoint objectivePoint)
		{
			_availableObjectivePoints.Add(objectivePoint);
			SortPoints();
		}

		private void SortPoints()
		{
			// OrderBy is stable, so points with equal Index keep their registration order. The
			// list is replaced by a new instance, so a reference taken earlier from
			// AvailableObjectivePoints does not see later registrations.
			List<ObjectivePoint> sortedList = _availableObjectivePoints.OrderBy(objectivePoint => objectivePoint.Index).ToList();
			_availableObjectivePoints = sortedList;
		}

		public ObjectivePoint GetNextPoint()
		{
			return _availableObjectivePoints.FirstOrDefault();
		}

		public IPromise ActivateNextPoint(BaseUnit newTarget = null, bool showVisuals = true)
		{
			Promise promise = new Promise();
			if (_availableObjectivePoints.IsNullOrEmpty())
			{
				promise.Reject(new Exception("No objective points are available"));
			}
			else
			{
				ObjectivePoint targetObjectivePoint = _availableObjectivePoints.FirstOrDefault();
				if (targetObjectivePoint == null)
				{
					promise.Reject(new Exception("Objective point not found"));
				}
				else
				{
					BaseUnit newClosestTarget = newTarget != null ? newTarget : PlayerControllerClient.Me.Unit;
					targetObjectivePoint.SetObjectivePoint(true, newClosestTarget, showVisuals);

					// The handler is declared before it is assigned so the lambda can unsubscribe
					// itself, which makes it run at most once per activation.
					Action<ObjectivePoint> onObjectivePointReached = null;
					onObjectivePointReached = (objectivePoint) =>
					{
						targetObjectivePoint.ObjectivePointReached -= onObjectivePointReached;
						_availableObjectivePoints.Remove(targetObjectivePoint);
						promise.Resolve();
					};

					targetObjectivePoint.ObjectivePointReached += onObjectivePointReached;

					ObjectivePointRegistered.SafeInvoke(targetObjectivePoint);
				}
			}

			return promise;
		}
	}
}
