/*
 * Drives a looping fire sound from a hitscan weapon's ramp-up ratio: a positive ratio starts the
 * sound if it is idle and sets pitch and volume from the ratio, while a ratio of zero or less, or
 * the client's round-over handler, stops it.
 */
using Assets.Scripts.Data;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.Scripts.Weapons
{
    public class HitscanRampupSound : MonoBehaviour
    {
        [Tooltip("Hitscan weapon this component applies to")]
        [SerializeField]
        private HitscanWeapon _hitscanWeapon;
        
        [Tooltip("The maximum pitch drop we apply for rampup")]
        [SerializeField]
        [Range(0, 1)]
        private float _maxPitchDrop = 0.4f;

        private AudioSource _audioSource;
    
        private void OnRoundOverClient(RoundOverData roundOverData)
        {
            if (_audioSource != null)
            {
                _audioSource.Stop();
            }
        }

        private void HitscanWeaponOnRampupRatioChanged(float rampupRatio)
        {
            if (rampupRatio <= 0)
            {
                _audioSource.Stop();
                return;
            }

            if (!_audioSource.isPlaying)
            {
                _audioSource.Play();
            }
        
            // Pitch rises linearly to 1 at full ramp-up: ratio 0.5 with a 0.4 drop gives 1 - 0.5 *
            // 0.4 = 0.8.
            _audioSource.pitch = 1 - (1 - rampupRatio) * _maxPitchDrop;
            _audioSource.volume = rampupRatio * SoundManager.instance.FireSoundMultiplier;
        }
    }
}
