/*
 * Holds one serializable avoidance rule (mask type, how it applies, a weight) plus an on/off flag
 * that callers set through SwitchActivation and read through IsOn.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.AI.Influence_Maps
{
    /// <summary>
    /// The definition of what an enemy will try to avoid
    /// </summary>
    [Serializable]
    public class InfluenceMaskDirective
    {
        public MaskType MaskType;
        public MaskApplicationType ApplicationType;
        /// <summary>
        /// Range only limits the inspector slider to 0..1; assignments from code are not clamped.
        /// </summary>
        [Range(0f, 1f)]
        public float Multiplier = 1f;
        /// <summary>
        /// Starts on, so a new directive is active until switched off.
        /// </summary>
        private bool _isOn = true;

        public bool IsOn
        {
            get { return _isOn; }
        }

        public void SwitchActivation(bool turnOn)
        {
            _isOn = turnOn;
        }

        public override string ToString()
        {
            return string.Format("MaskType: {0}, ApplicationType: {1}, Multiplier: {2}", MaskType, ApplicationType, Multiplier);
        }
    }
}
