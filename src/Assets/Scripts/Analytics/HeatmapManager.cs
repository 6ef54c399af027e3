using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Analytics.Events.Round;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using MideRel.Utils;
using UnityEngine;

namespace Assets.Scripts.Analytics
{
    // The game server's heatmap of a round: where the human players' units went (sampled once a second while the
    // round runs, and at death), the score and damage each unit made, and where units died. When the round ends it
    // all goes out as one analytics event and the collection starts over.
    public class HeatmapManager
    {
        #region Private Members

        private readonly CobraAnalyticsManager _analyticsManager;
        private readonly Dictionary<BaseUnit, UnitHeatmapData> _registeredUnits = new Dictionary<BaseUnit, UnitHeatmapData>();
        private readonly List<UnitHeatmapData> _unregisteredUnits = new List<UnitHeatmapData>();
        private readonly List<DeathHeatmapData> _deaths = new List<DeathHeatmapData>();

        private class UnitHeatmapData
        {
            public string PlayerId;
            public string UnitType;
            public float RegisteredTime;
            public float Score;
            public float Damage;
            public List<float[]> Positions = new List<float[]>();
        }

        private class DeathHeatmapData
        {
            public string UnitType;
            public float Time;
            public float[] Position;
        }

        #endregion

        #region Init

        private HeatmapManager(CobraAnalyticsManager analyticsManager)
        {
            _analyticsManager = analyticsManager;
        }

        public static HeatmapManager Instance { get; private set; }

        public static void Init(CobraAnalyticsManager analyticsManager)
        {
            Instance = new HeatmapManager(analyticsManager);
        }

        #endregion

        #region Collecting

        public void RegisterUnitForPositionData(BaseUnit unit, float time)
        {
            if (unit == null || _registeredUnits.ContainsKey(unit))
            {
                return;
            }

            _registeredUnits[unit] = new UnitHeatmapData
            {
                PlayerId = unit.PublicId,
                UnitType = unit.Type.ToString(),
                RegisteredTime = time
            };
            CollectPositionData(unit);
        }

        public void UnregisterUnitForPositionData(BaseUnit unit)
        {
            UnitHeatmapData unitData;
            if (unit == null || !_registeredUnits.TryGetValue(unit, out unitData))
            {
                return;
            }

            _registeredUnits.Remove(unit);
            _unregisteredUnits.Add(unitData);
        }

        public void TryCollectPositionData()
        {
            if (CobraStateMachine.Instance == null || CobraStateMachine.Instance.GameState != GameStateType.Running)
            {
                return;
            }

            foreach (var unit in _registeredUnits.Keys.ToArray())
            {
                if (unit == null)
                {
                    // destroyed without dying (its player left): keep what it collected
                    _unregisteredUnits.Add(_registeredUnits[unit]);
                    _registeredUnits.Remove(unit);
                    continue;
                }

                CollectPositionData(unit);
            }
        }

        public void CollectPositionData(BaseUnit unit)
        {
            UnitHeatmapData unitData;
            if (unit == null || !_registeredUnits.TryGetValue(unit, out unitData))
            {
                return;
            }

            var position = unit.transform.position;
            unitData.Positions.Add(new[] { Round(position.x), Round(position.z), Round(Time.time - unitData.RegisteredTime) });
        }

        public void CollectDeathData(Transform deathTransform, UnitType unitType)
        {
            if (deathTransform == null)
            {
                return;
            }

            var position = deathTransform.position;
            _deaths.Add(new DeathHeatmapData
            {
                UnitType = unitType.ToString(),
                Time = Round(Time.time),
                Position = new[] { Round(position.x), Round(position.z) }
            });
        }

        public void AddUnitScore(BaseUnit unit, float score)
        {
            UnitHeatmapData unitData;
            if (unit != null && _registeredUnits.TryGetValue(unit, out unitData))
            {
                unitData.Score += score;
            }
        }

        public void AddUnitDamage(BaseUnit unit, float damage)
        {
            UnitHeatmapData unitData;
            if (unit != null && _registeredUnits.TryGetValue(unit, out unitData))
            {
                unitData.Damage += damage;
            }
        }

        #endregion

        #region Sending

        public void SendAllData(bool didMonstersWin)
        {
            var units = _unregisteredUnits.Concat(_registeredUnits.Values).ToList();
            if (units.Count > 0 || _deaths.Count > 0)
            {
                var heatmapEvent = new HeatmapRoundEvent(WelrenexNetworkManager.ServerId)
                {
                    EventType = global::Analytics.EventType.GameServer.ToString(),
                    WinningTeam = didMonstersWin ? UnitMetaType.Monster.ToString() : UnitMetaType.Army.ToString(),
                    Units = JsonUtil.Serialize(units),
                    Deaths = JsonUtil.Serialize(_deaths)
                };
                _analyticsManager.LogImmediateEvent(heatmapEvent);
            }

            _unregisteredUnits.Clear();
            _deaths.Clear();
            foreach (var unitData in _registeredUnits.Values)
            {
                unitData.Positions.Clear();
                unitData.Score = 0f;
                unitData.Damage = 0f;
            }
        }

        private static float Round(float value)
        {
            return (float)Math.Round(value, 2);
        }

        #endregion
    }
}
