/*
 * Succeeds when this unit is inside any uncaptured capture point. The lookup is reused by
 * IsCapturePointContested.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;

namespace AI.Behaviors
{
    public class IsInCapturePoint : Conditional
    {
        protected BaseUnit _unit;
        protected CapturePoint[] _capturePoints;

        public override void OnAwake()
        {
            _unit = GetComponent<BaseUnit>();

            // Without a BaseUnit it logs and returns before collecting points.
            if (_unit == null)
            {
                Debug.LogWarningFormat("No BaseUnit is found on {0}", transform.name);
                return;
            }

            // Points are gathered once at awake, so capture points created later are never
            // checked.
            _capturePoints = FindObjectsOfType<CapturePoint>();
        }

        protected CapturePoint InCapturePoint()
        {
            // Returns the first uncaptured point that contains the unit, in the order
            // FindObjectsOfType returned them; captured points are skipped even when the unit is
            // inside.
            for (var i = 0; i < _capturePoints.Length; i++)
            {
                if (_capturePoints[i].IsCaptured == false && _capturePoints[i].IsMonsterInPoint(_unit))
                {
                    return _capturePoints[i];
                }
            }
            return null;
        }

        public override TaskStatus OnUpdate()
        {
            return InCapturePoint() != null ? TaskStatus.Success : TaskStatus.Failure;
        }
    }
}
