/*
 * Picks an enemy to contest a capture point: if this unit stands in an uncaptured point that also
 * holds army units, the first detected unit found inside becomes Target. Capture points are
 * gathered once at awake, so points created later are not considered.
 */
using Assets.Scripts.AI.Behaviors;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace AI.Behaviors
{
    public class SetCapturePointTarget : UnitAction<BaseUnit>
    {
        public SharedGameObject Target;
        public SharedUnitData UnitData;

        private CapturePoint[] _capturePoints;

        public override void OnAwake()
        {
            base.OnAwake();
            _capturePoints = UnityEngine.Object.FindObjectsOfType<CapturePoint>();
        }

        public override TaskStatus OnUpdate()
        {
            var capturePoint = InCapturePoint();
            // Fails early when the unit is in no uncaptured point or when no army unit is there.
            if (capturePoint == null || !capturePoint.IsArmyInPoint())
            {
                return TaskStatus.Failure;
            }

            // Walks UnitData in its stored order and takes the first unit that is inside the
            // point.
            for (int i = 0; i < UnitData.Value.Count; i++)
            {
                if (capturePoint.IsArmyInPoint(UnitData.Value[i].Unit.BaseUnit))
                {
                    Target.SetValue(UnitData.Value[i].Unit.gameObject);
                    
                    return TaskStatus.Success;
                }
            }
            return TaskStatus.Failure;
        }

        private CapturePoint InCapturePoint()
        {
            for (int i = 0; i < _capturePoints.Length; i++)
            {
                if (!_capturePoints[i].IsCaptured && _capturePoints[i].IsMonsterInPoint(_unit))
                {
                    return _capturePoints[i];
                }
            }
            
            return null;
        }
    }
}
