using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

namespace Assets.Scripts.AI.Prediction
{
    /// <summary>
    /// The path a unit is assumed to take towards a target, found with the unit's A* seeker, and the point a given
    /// distance ahead of the unit along it.
    /// </summary>
    public class PredictionSeeker
    {
        private readonly BaseUnit _unit;
        private readonly List<Vector3> _path = new List<Vector3>();

        public PredictionSeeker(BaseUnit unit)
        {
            _unit = unit;
        }

        public void SetTarget(Vector3 target)
        {
            if (_unit == null)
            {
                return;
            }

            var seeker = _unit.GetComponent<Seeker>();
            if (seeker == null)
            {
                seeker = _unit.gameObject.AddComponent<Seeker>();
            }

            if (!seeker.IsDone())
            {
                return;
            }

            seeker.StartPath(_unit.transform.position, target, OnPathComplete);
        }

        // Vector3.zero when there is no path to follow.
        public Vector3 GetPointOnPathByDistance(float distance)
        {
            if (_unit == null || _path.Count == 0)
            {
                return Vector3.zero;
            }

            var position = _unit.transform.position;
            var segmentIndex = GetNearestSegmentIndex(position);
            var previous = position;
            for (var i = segmentIndex + 1; i < _path.Count; i++)
            {
                var segmentLength = Vector3.Distance(previous, _path[i]);
                if (distance <= segmentLength)
                {
                    return segmentLength <= 0f ? _path[i] : Vector3.Lerp(previous, _path[i], distance / segmentLength);
                }

                distance -= segmentLength;
                previous = _path[i];
            }

            return _path[_path.Count - 1];
        }

        private void OnPathComplete(Path path)
        {
            _path.Clear();
            if (path != null && !path.error)
            {
                _path.AddRange(path.vectorPath);
            }
        }

        // The path point nearest to the unit; walking continues from the unit towards the point after it.
        private int GetNearestSegmentIndex(Vector3 position)
        {
            var nearestIndex = 0;
            var nearestDistance = float.MaxValue;
            for (var i = 0; i < _path.Count; i++)
            {
                var pointDistance = (position - _path[i]).sqrMagnitude;
                if (pointDistance < nearestDistance)
                {
                    nearestDistance = pointDistance;
                    nearestIndex = i;
                }
            }

            return nearestIndex;
        }
    }
}
