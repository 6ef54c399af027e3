/*
 * Picks an artillery aim point by predicting where the nearest detected unit will be when a shell
 * lands. At most once per CheckInterval, it points every detected unit's path seeker at the first
 * defense point. It then reads the nearest unit's speed and the crosshair's projectile travel
 * time, and walks that far along the predicted path. The point goes into Target and the task
 * returns Running; missing data gives Failure.
 */
using Assets.Scripts.AI.Prediction;
using Assets.Scripts.Managers;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Pathfinding;
using UnityEngine;

namespace Assets.Scripts.AI.Behaviors
{
    public class PredictTarget : BehaviorDesigner.Runtime.Tasks.Action
    {
        public SharedUnitData UnitData;

        public SharedVector3 Target;

        public SharedFloat CheckInterval;    

        private Artillery _artillery;

        private float _lastTimeChecked;

        public override void OnAwake()
        {
            _lastTimeChecked = Time.time;

            _artillery = GetComponent<Artillery>();
        }

        public override TaskStatus OnUpdate()
        {
            if (Time.time - _lastTimeChecked < CheckInterval.Value)
            {
                return TaskStatus.Running;
            }
            _lastTimeChecked = Time.time;


            // The task needs both detected units and at least one defense point, since paths are
            // aimed at DefensePoints[0].
            if (UnitData.Value.Count == 0 || NetworkedBuildingManager.Instance.DefensePoints.Count == 0)
                return TaskStatus.Failure;

            for(int i = 0; i < UnitData.Value.Count; i++)
            {
                if (UnitData.Value[i] == null || UnitData.Value[i].Unit == null)
                    continue;
                var pack = PredictionManager.instance.GetPredictionPack(UnitData.Value[i].Unit.BaseUnit);
                if (pack == null) continue;
                pack.Seeker.SetTarget(NetworkedBuildingManager.Instance.DefensePoints[0].transform.position);
            }
            var nearestUnit = AiTools.FindNearestEnemy(UnitData.Value);
            if (nearestUnit == null)
                return TaskStatus.Failure;
            
            var predictionPack = PredictionManager.instance.GetPredictionPack(nearestUnit.Unit.BaseUnit);
            if (predictionPack == null)
                return TaskStatus.Failure;
            float speed = predictionPack.Speedometer.GetCurrentSpeed();

            var time = _artillery.ArtilleryController.Crosshair.CurrentProjectileTravelTime();

            // The distance ahead is speed times flight time: 4 units per second over 1.5 seconds
            // gives a point 6 units along the path.
            float dist = speed * time;

            var pos = predictionPack.Seeker.GetPointOnPathByDistance(dist);
            // A zero vector is taken to mean that no point was found.
            if (pos == Vector3.zero)
                return TaskStatus.Failure;

            Target.SetValue(pos);

            return TaskStatus.Running;
        }
    }
}
