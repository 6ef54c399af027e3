/*
 * A client-only sound player for an ability, with two modes. The one-shot mode throttles repeats
 * and randomizes pitch. The start-loop-end mode plays the start clip, fades the loop in, and on
 * stop fades it out while playing the end clip. Awake creates a dedicated AudioSource from
 * SoundManager as a child and computes _originalVolume from the multipliers. _isPlayingLoop gates
 * both StartLoopSequence and StopLoopSequence. StopAllCoroutines in each cancels pending fades and
 * the auto-stop timer, so _autoStopCoroutine is reset with it.
 */
using System.Collections;
using Assets.Scripts.Utils;
using static Assets.Scripts.Utils.TweenEases;
using UnityEngine;

namespace Assets.Scripts.Abilities.Base
{
    public class AbilitySoundHandler : MonoBehaviour
    {
        [SerializeField]
        private AudioClip _oneShotClip;

        /// <summary>
        /// The pitch is 1 plus a random offset within ±range. For example, 0.2 gives a pitch
        /// between 0.8 and 1.2.
        /// </summary>
        [Range(0, 1), SerializeField]
        private float _pitchRandomnessRange;

        [Header("Start-Loop-End")]

        [SerializeField]
        private AudioClip _startClip;

        [SerializeField]
        private AudioClip _loopClip;

        [SerializeField]
        private AudioClip _endClip;

        private AudioSource _audioSource;

        private float _lastSfxPlayTime;

        private bool _isPlayingLoop;

        /// <summary>
        /// The volume after all multipliers. It is the target of loop fade-ins and the base for
        /// one-shot volume.
        /// </summary>
        private float _originalVolume;

        [Tooltip("The amount of time to fade the loop clip in")]
        [SerializeField]
        private float _loopFadeInTime = 0.3f;

        [Tooltip("The amount of time to fade the loop clip out")]
        [SerializeField]
        private float _loopFadeOutTime = 0.3f;

        [Tooltip("Sound volume multiplier for this specific handler")]
        [SerializeField, Range(0.1f, 5.0f)]
        private float _volumeMultiplier = 1f;

        /// <summary>
        /// The absolute Time.time at which the loop stops. A repeated start with a duration moves
        /// it.
        /// </summary>
        private float _autoStopTime;

        private Coroutine _autoStopCoroutine;


        private void Awake()
        {
            if (!WelrenexNetworkManager.IsClient)
            {
                // Destroys only this component, not the GameObject.
                Destroy(this);
                return;
            }

            if (SoundManager.instance == null)
            {
                Debug.LogWarning("AbilitySoundHandler awake called while SoundManager.instance is null!");
                Destroy(this);
                return;
            }

            _audioSource = SoundManager.instance.InstansiateSfxAudioSource();
            _audioSource.transform.SetParent(transform);
            _audioSource.transform.localPosition = Vector3.zero;
            _audioSource.transform.localRotation = Quaternion.identity;

            var ability = GetComponent<BaseAbility>();
            if (ability != null)
            {
                // The ability's multiplier replaces the general one. For example, source volume 1,
                // ability multiplier 0.5 and _volumeMultiplier 2 give 1 × 0.5 × 2 = 1.
                _audioSource.volume *= ability.SoundVolumeMultiplier;
            }
            else
            {
                _audioSource.volume *= SoundManager.instance.GeneralSoundMultiplier;
            }
            _audioSource.volume *= _volumeMultiplier;
            _originalVolume = _audioSource.volume;
        }

        private void OnDisable()
        {
            if (_audioSource)
            {
                _audioSource.Stop();
            }

            // Resetting the flag lets the next StartLoopSequence play the start clip again.
            _isPlayingLoop = false;
        }

        private void InternalPlayOneShot(AudioClip clip)
        {
            if (clip == null)
            {
                return;
            }

            float pitch = 1.0f;
            if (_pitchRandomnessRange != 0)
            {
                pitch += Random.Range(-_pitchRandomnessRange, _pitchRandomnessRange);
            }
            // _originalVolume already includes _volumeMultiplier, so a one-shot gets it twice. For
            // example, a base of 0.4 with multiplier 1.5 is stored as 0.6 and plays at 0.9.
            SoundManager.instance.PlayClipAtPoint(clip, transform.position, _originalVolume * _volumeMultiplier, pitch);
        }

        private IEnumerator FadeLoopSound(bool isFadeIn)
        {
            float from;
            float to;
            
            if (isFadeIn)
            {
                from = 0.0f;
                to = _originalVolume;
            }
            else
            {
                // A fade-out starts from the current volume, which may still be partway through a
                // fade-in.
                from = _audioSource.volume;
                to = 0.0f;
            }

            yield return FastTween.Tween(from, to, isFadeIn ? _loopFadeInTime : _loopFadeOutTime, volume =>
            {
                _audioSource.volume = volume;
            }, EaseType.linear,
            () =>
            {
                // The source is stopped only when a fade-out completes, so the looping clip keeps
                // running through a fade-in.
                if (!isFadeIn)
                {
                    _audioSource.Stop();
                }
                return;
            });
        }

        private void TryPlayLoopedSound()
        {
            // StartCoroutine cannot run on an inactive object, so the loop is skipped in that
            // case.
            if (_loopClip == null || !gameObject.activeInHierarchy)
            {
                return;
            }

            _audioSource.loop = true;
            _audioSource.clip = _loopClip;
            // The loop starts silent, and FadeLoopSound raises it to _originalVolume.
            _audioSource.volume = 0.0f;
            _audioSource.Play();

            StartCoroutine(FadeLoopSound(true));
        }

        private void TrySetAutoStopLoop(float duration)
        {
            // A zero or negative duration means no auto-stop, and the loop plays until
            // StopLoopSequence is called.
            if (duration <= 0f || !_isPlayingLoop)
            {
                return;
            }

            _autoStopTime = Time.time + duration;
            // One polling coroutine reads _autoStopTime each frame, so extending the loop only
            // updates the time.
            if (_autoStopCoroutine == null)
            {
                _autoStopCoroutine = StartCoroutine(AutoStopLoop());
            }
        }

        private IEnumerator AutoStopLoop()
        {
            // For example, starting at time 10 with duration 3 polls until 13 and then stops. The
            // poll exits early if the loop was already stopped, and StopLoopSequence then returns
            // at once.
            while (_isPlayingLoop && _autoStopTime > Time.time)
            {
                yield return null;
            }

            StopLoopSequence();

            _autoStopCoroutine = null;
        }

        public void StartLoopSequence(float autoStopDuration = 0f)
        {
            // While already looping, a call only refreshes the auto-stop time and never replays
            // the start clip.
            if (_isPlayingLoop)
            {
                TrySetAutoStopLoop(autoStopDuration);
                return;
            }

            // Cancels any fade-out still running from an earlier stop, which would otherwise
            // silence and stop the new loop.
            StopAllCoroutines();
            _autoStopCoroutine = null;
            InternalPlayOneShot(_startClip);
            TryPlayLoopedSound();

            _isPlayingLoop = true;
            TrySetAutoStopLoop(autoStopDuration);
        }

        public void StopLoopSequence()
        {
            if (!_isPlayingLoop)
            {
                return;
            }

            // Clearing the flag first makes a second stop call a no-op.
            _isPlayingLoop = false;

            StopAllCoroutines();
            StartCoroutine(FadeLoopSound(false));
            InternalPlayOneShot(_endClip);
        }

        public void PlayOneShotClip()
        {
            if (_oneShotClip == null)
            {
                return;
            }

            // For example, with a buffer of 0.25 s and a last play at 10.0, a call at 10.1 is
            // dropped and one at 10.3 plays. A buffer of 0 disables throttling.
            if (SoundManager.instance.AbilitySfxMinBufferTime > 0f &&
                Time.time - _lastSfxPlayTime < SoundManager.instance.AbilitySfxMinBufferTime)
            {
                return;
            }

            InternalPlayOneShot(_oneShotClip);
            _lastSfxPlayTime = Time.time;
        }
    }
}
