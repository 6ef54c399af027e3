using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.AI.Prediction
{
    /// <summary>
    /// A unit's average ground speed over the last second of position samples.
    /// </summary>
    public class UnitSpeedometer
    {
        private const float SampleWindow = 1f;

        private readonly Queue<KeyValuePair<float, Vector3>> _samples = new Queue<KeyValuePair<float, Vector3>>();

        public void Sample(Vector3 position, float time)
        {
            _samples.Enqueue(new KeyValuePair<float, Vector3>(time, position));
            while (_samples.Count > 1 && time - _samples.Peek().Key > SampleWindow)
            {
                _samples.Dequeue();
            }
        }

        public float GetCurrentSpeed()
        {
            if (_samples.Count < 2)
            {
                return 0f;
            }

            var distance = 0f;
            Vector3? previous = null;
            var firstTime = 0f;
            var lastTime = 0f;
            foreach (var sample in _samples)
            {
                if (previous == null)
                {
                    firstTime = sample.Key;
                }
                else
                {
                    distance += Vector3.Distance(previous.Value, sample.Value);
                }

                previous = sample.Value;
                lastTime = sample.Key;
            }

            var elapsed = lastTime - firstTime;
            return elapsed > 0f ? distance / elapsed : 0f;
        }
    }
}
