using System.Collections.Generic;
using Assets.Scripts.Abilities;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Server;
using Beebyte.Obfuscator;
using UnityEngine;

namespace Assets.Scripts.Analytics.Events.Data
{
    // A monster's round: the units it killed per ability slot and by stepping on them, the buildings it destroyed
    // and the distance it walked.
    [Skip]
    public class MonsterUnitRoundData : BaseUnitRoundData
    {
        private readonly Dictionary<int, float> _killsByAbilityIndex = new Dictionary<int, float>();
        private Vector3 _lastPosition;

        public MonsterUnitRoundData(BaseUnit unit, Reward totalRewards) : base(unit, totalRewards)
        {
            _lastPosition = unit.transform.position;
            unit.EventHandler.DestructionCaused += OnDestructionCaused;
            unit.PostInput += OnPostInput;
        }

        public int SteppedOnKillingAmount { get; private set; }

        public int BuildingsDestroyed { get; private set; }

        public float DistanceTraveled { get; private set; }

        public int GetKillsAmountWithAbility(int abilityIndex)
        {
            return (int)GetValue(_killsByAbilityIndex, abilityIndex);
        }

        private void OnDestructionCaused(BaseAbility ability, Damageable damageable)
        {
            if (damageable == null)
            {
                return;
            }

            if (damageable.BaseUnit != null)
            {
                if (ability == null)
                {
                    SteppedOnKillingAmount++;
                }
                else
                {
                    AddValue(_killsByAbilityIndex, GetAbilityIndex(ability), 1);
                }
            }
            else if (damageable.Building != null)
            {
                BuildingsDestroyed++;
            }
        }

        private void OnPostInput(PlayerInputCommandInput input, bool isFirstExecution)
        {
            if (!isFirstExecution || Unit == null)
            {
                return;
            }

            var position = Unit.transform.position;
            DistanceTraveled += Vector3.Distance(_lastPosition, position);
            _lastPosition = position;
        }
    }
}
