/*
 * Keeps a unit's timed stat modifiers in a list and folds them into one current value per stat
 * type. Tick first clears the bit mask that marks which stats have a value. It then subtracts the
 * network delta time, drops expired entries and applies the rest again. Reads fall back to a
 * per-type default when no active entry set the bit. Auras use float.MaxValue as a duration that
 * never counts down, and only RemoveAuraEffect removes them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using Beebyte.Obfuscator;
using UnityEngine;

namespace Assets.Scripts.Units.Controllers
{
    [NoNeedToSkip]
    public class UnitTemporalStatModifiers
    {
        /// <summary>
        /// This is the sentinel duration for auras. It is compared with Equals, so only this exact
        /// value marks an aura.
        /// </summary>
        private const float AuraDurationTemporalStatModifierMark = float.MaxValue;

        private const float MinimumSpeedModifier = 0.0f;
        private const float MaximumSpeedModifier = 15f;

        private const float MinimumForwardBoosterModifier = 0.0f;
        private const float MaximumForwardBoosterModifier = 15f;

        public List<UnitTemporalStatModifier> TemporalStatModifiers = new List<UnitTemporalStatModifier>();

        private readonly EnumDictionary<TemporalStatModifierType, float> _temporalStatModifierValues;
        /// <summary>
        /// Holds one bit per stat type, indexed by the enum's integer value, so the enum values
        /// must run from 0 to count minus 1. An unset bit makes reads return the default.
        /// </summary>
        readonly BitArray _statBitMask = new BitArray(Enum.GetNames(typeof(TemporalStatModifierType)).Length, false);
        private UnitTemporalStatModifier _modifier;
        private int _statModifierIndex;
        private BaseUnit _unit;

        public UnitTemporalStatModifiers(BaseUnit unit)
        {
            List<TemporalStatModifierType> allStatTypes = Enum.GetValues(typeof(TemporalStatModifierType)).Cast<TemporalStatModifierType>().ToList();
            this._temporalStatModifierValues = new EnumDictionary<TemporalStatModifierType, float>();
            foreach (TemporalStatModifierType statType in allStatTypes)
            {
                // Fills every slot with its default; an enum value that GetDefaultValue has no
                // case for throws here.
                _temporalStatModifierValues[(int)statType] = GetDefaultValue(statType);
            }

            ResetTemporalStatModifiers();
            _unit = unit;
        }

        public void Tick()
        {
            // The reset must come first, so each stat is rebuilt from its default instead of
            // stacking on the previous tick's result.
            ResetTemporalStatModifiers();
            TickTemporalStatModifiers();
        }

        private void TickTemporalStatModifiers()
        {
            _statModifierIndex = TemporalStatModifiers.Count - 1;
            // Walks the list backwards so RemoveAt does not shift the entries still to be visited.
            for (; _statModifierIndex >= 0; _statModifierIndex--)
            {
                _modifier = TemporalStatModifiers[_statModifierIndex];

                if (!_modifier.Duration.Equals(AuraDurationTemporalStatModifierMark))
                {
                    // Example: a duration of 0.25 with a delta of 0.1 goes to 0.15, then 0.05,
                    // then -0.05, and is removed on the third tick without being applied.
                    _modifier.Duration -= WelrenexNetworkManager.NetworkDeltaTime;
                    if (_modifier.Duration <= 0)
                    {
                        TemporalStatModifiers.RemoveAt(_statModifierIndex);
                        continue;
                    }
                }

                // Writes the modifier back to its slot so the list keeps the reduced duration.
                TemporalStatModifiers[_statModifierIndex] = _modifier;
                ApplyActiveModifier(_modifier);
            }
        }

        private void ApplyActiveModifier(UnitTemporalStatModifier modifier)
        {
            int modifierTypeAsIndex = (int)modifier.StatModifierType;
            // Reads the running value: the default if no modifier of this type has been applied
            // since the last reset, otherwise the value built so far.
            float currentValue = GetTemporalStatModifierCurrentValue(modifier.StatModifierType);

            switch (modifier.StatModifierType)
            {
                case TemporalStatModifierType.DamageDone:
                case TemporalStatModifierType.DamageReceived:
                case TemporalStatModifierType.HealthRegeneration:
                    // These stack by multiplication: 0.5 and 2.0 on DamageDone give 1*0.5*2.0 =
                    // 1.0.
                    _temporalStatModifierValues[modifierTypeAsIndex] = currentValue * modifier.Modifier;
                    break;
                case TemporalStatModifierType.Speed:
                    // This is the same product, clamped to 0..15, so three 3x boosts give 27,
                    // clamped to 15.
                    _temporalStatModifierValues[modifierTypeAsIndex] = Mathf.Clamp(currentValue * modifier.Modifier, MinimumSpeedModifier, MaximumSpeedModifier);
                    break;
                case TemporalStatModifierType.Freeze:
                    // Freeze adds up and is clamped to 0..1: 0.6 and 0.7 give 1.
                    _temporalStatModifierValues[modifierTypeAsIndex] = Mathf.Clamp01(currentValue + modifier.Modifier);
                    break;
                case TemporalStatModifierType.Burrow:
                case TemporalStatModifierType.RotationLock:
                case TemporalStatModifierType.MovementLock:
                case TemporalStatModifierType.AbilityInputLock:
                case TemporalStatModifierType.MovementInputLock:
                    // Locks do not stack. Each one overwrites the value, so in Tick the entry
                    // visited last, the one with the lowest list index, decides.
                    _temporalStatModifierValues[modifierTypeAsIndex] = modifier.Modifier;
                    break;
                case TemporalStatModifierType.ForwardBoosters:
                    // This also overwrites rather than combining, after clamping to 0..15.
                    _temporalStatModifierValues[modifierTypeAsIndex] = Mathf.Clamp(modifier.Modifier, MinimumForwardBoosterModifier, MaximumForwardBoosterModifier);
                    break;
                default:
                    // A type with no case here throws, as in GetDefaultValue.
                    throw new ArgumentOutOfRangeException();
            }

            _statBitMask.Set(modifierTypeAsIndex, true);
        }

        public float GetTemporalStatModifierCurrentValue(TemporalStatModifierType statModifierType)
        {
            if (!_statBitMask.Get((int)statModifierType))
                return GetDefaultValue(statModifierType);

            return _temporalStatModifierValues[(int)statModifierType];
        }

        public void AddTemporalStatModifier(TemporalStatModifierType statModifierType, float duration, float modifyAmount = 1f)
        {
            if (duration <= 0)
                return;

            //Although we apply the server side visuals based on this, we just disable all interaction and only use the calculations server side.
            if (!_unit.isServer && statModifierType.IsServerSideTemporalStatModifier())
                return;

            UnitTemporalStatModifier newStatModifier = new UnitTemporalStatModifier() { StatModifierType = statModifierType, Duration = duration, Modifier = modifyAmount };
            TemporalStatModifiers.Add(newStatModifier);
            // The modifier is applied at once, so its value can be read before the next Tick. It
            // combines with whatever has already built up for that type since the last reset.
            ApplyActiveModifier(newStatModifier);
        }

        public void AddAuraEffect(TemporalStatModifierType statModifierType, float modifyAmount)
        {
            // An aura with the same type and exact amount is added only once; a different amount
            // adds a second entry that stacks.
            foreach (var temporalStatModifier in TemporalStatModifiers)
            {
                if (temporalStatModifier.StatModifierType == statModifierType &&
                    temporalStatModifier.Duration.Equals(AuraDurationTemporalStatModifierMark) &&
                    temporalStatModifier.Modifier.Equals(modifyAmount))
                {
                    return;
                }
            }
            AddTemporalStatModifier(statModifierType, AuraDurationTemporalStatModifierMark, modifyAmount);
        }

        public void RemoveAuraEffect(TemporalStatModifierType statModifierType, float modifyAmount)
        {
            // indexToRemove counts the entries up to the first aura that matches the type and
            // exact amount. Only that one entry is removed, and its effect stays in the values
            // until the next Tick rebuilds them.
            int indexToRemove = 0;
            bool removeAura = false;
            foreach (var temporalStatModifier in TemporalStatModifiers)
            {
                if (temporalStatModifier.StatModifierType == statModifierType &&
                    temporalStatModifier.Duration.Equals(AuraDurationTemporalStatModifierMark) &&
                    temporalStatModifier.Modifier.Equals(modifyAmount))
                {
                    removeAura = true;
                    break;
                }
                indexToRemove++;
            }

            if (!removeAura)
                return;

            TemporalStatModifiers.RemoveAt(indexToRemove);
        }

        void ResetTemporalStatModifiers()
        {
            // Only clears the bits. Old values stay in the store, but reads ignore them until a
            // modifier sets the bit again.
            _statBitMask.SetAll(false);
        }


        /// <summary>
        /// These are neutral values: 1 for the multiplier stats, 0 for the additive or flag stats.
        /// </summary>
        private float GetDefaultValue(TemporalStatModifierType temporalStatModifierType)
        {
            switch (temporalStatModifierType)
            {
                case TemporalStatModifierType.Speed:
                case TemporalStatModifierType.DamageDone:
                case TemporalStatModifierType.DamageReceived:
                case TemporalStatModifierType.HealthRegeneration:
                    return 1.0f;
                case TemporalStatModifierType.ForwardBoosters:
                case TemporalStatModifierType.Burrow:
                case TemporalStatModifierType.RotationLock:
                case TemporalStatModifierType.MovementLock:
                case TemporalStatModifierType.AbilityInputLock:
                case TemporalStatModifierType.MovementInputLock:
                case TemporalStatModifierType.Freeze:
                    return 0.0f;
                default:
                    throw new ArgumentOutOfRangeException("temporalStatModifierType", temporalStatModifierType, null);
            }
        }
    }
}
