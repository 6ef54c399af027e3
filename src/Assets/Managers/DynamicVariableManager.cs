/*
 * Holds inspector-tuned global balance factors and exposes them as multipliers. They cover speed
 * for all units, damage per army or monster meta type, and the fraction of health restored to
 * monsters when a defense point is destroyed.
 */
using System;
using Assets.Scripts.Networking;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using UnityEngine;

namespace Assets.Scripts.Managers
{
    public class DynamicVariableManager : MonoSingleton<DynamicVariableManager>
    {
        [Tooltip("The monster base damage used throughout the game for dynamic balancing")] 
        [SerializeField, Range(1, 100)]
        private float _monsterBaseDamage = 1;
        [Tooltip("The army base damage used throughout the game for dynamic balancing")] 
        [SerializeField, Range(1, 100)]
        private float _armyBaseDamage = 1;
        [Tooltip("All unit base speed used throughout the game for dynamic balancing")] 
        [SerializeField, Range(.1f, 20)]
        private float _unitsBaseSpeed = 1;
        [Tooltip("The percentage of health restored to living monsters when the defense point is destroyed")]
        [SerializeField, Range(0f, 1f)]
        private float _segmentEndMonsterHealPercent = 0.5f;
        
        protected override void InternalInit()
        {
        }

        protected override void InternalOnDestroy()
        {
        }

        /// <summary>
        /// Linear scale; e.g. base speed 1.5 and an amount of 4 gives 6.
        /// </summary>
        public float GetCalculatedSpeed(float speedAmount)
        {
            return _unitsBaseSpeed * speedAmount;
        }

        /// <summary>
        /// Picks the factor by meta type; e.g. an army base of 2 and an amount of 15 gives 30. Any
        /// other UnitMetaType throws ArgumentOutOfRangeException.
        /// </summary>
        public float GetCalculatedDamage(UnitMetaType unitMetaType, float amount)
        {
            switch(unitMetaType)
            {
                case UnitMetaType.Army:
                    return _armyBaseDamage * amount;
                case UnitMetaType.Monster:
                    return _monsterBaseDamage * amount;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Returned as a fraction from 0 to 1, the range the inspector's Range attribute allows.
        /// </summary>
        public float GetSegmentEndMonsterHealPercent()
        {
            return _segmentEndMonsterHealPercent;
        }
    }
}
