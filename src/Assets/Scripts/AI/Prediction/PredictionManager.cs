using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.AI.Prediction
{
    /// <summary>
    /// Keeps, for every unit a bot wants to lead its shots on (PredictTarget), where that unit is heading and how
    /// fast it moves. A unit's pack is made on first request and dropped when the unit is gone.
    /// </summary>
    public class PredictionManager : MonoSingleton<PredictionManager>
    {
        private readonly Dictionary<BaseUnit, PredictionPack> _predictionPacks = new Dictionary<BaseUnit, PredictionPack>();

        protected override void InternalInit()
        {
        }

        protected override void InternalOnDestroy()
        {
            _predictionPacks.Clear();
        }

        public PredictionPack GetPredictionPack(BaseUnit unit)
        {
            if (unit == null)
            {
                return null;
            }

            PredictionPack predictionPack;
            if (!_predictionPacks.TryGetValue(unit, out predictionPack))
            {
                predictionPack = new PredictionPack(unit);
                _predictionPacks.Add(unit, predictionPack);
            }

            return predictionPack;
        }

        private void Update()
        {
            foreach (var unit in _predictionPacks.Keys.ToList())
            {
                if (unit == null)
                {
                    _predictionPacks.Remove(unit);
                    continue;
                }

                _predictionPacks[unit].Speedometer.Sample(unit.transform.position, Time.time);
            }
        }
    }
}
