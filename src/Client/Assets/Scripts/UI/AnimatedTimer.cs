/*
 * Shows the seconds part of the round's remaining time as a two-digit number. It fires an animator
 * "Tick" trigger each time that number changes. It listens to RoundTimeManager from Awake until
 * OnDestroy but ignores updates while inactive. StartTimer activates it and applies the current
 * synced time at once.
 */
using System;
using Assets.Scripts.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI {
    public class AnimatedTimer : MonoBehaviour {
        [Tooltip("Text of the countdown timer")] [SerializeField]
        private Text _timerText;

        [Tooltip("Animator object which contains a 'Tick' trigger")] [SerializeField]
        public Animator _timerAnimator;

        private int _lastTimeTicked;

        private void Awake() {
            RoundTimeManager.RemainingTimeChangedOnClient += OnRemainingTimeChangedOnClient;
            gameObject.SetActive(false);
        }

        private void OnDestroy() {
            RoundTimeManager.RemainingTimeChangedOnClient -= OnRemainingTimeChangedOnClient;
        }

        private void OnRemainingTimeChangedOnClient(int remainingTime) {
            if (!gameObject.activeInHierarchy) {
                return;
            }

            // TimeSpan.Seconds is the 0–59 seconds component, not total seconds: 75 gives 15 and
            // 60 gives 0.
            var currentTime = TimeSpan.FromSeconds(remainingTime).Seconds;

            if (currentTime == _lastTimeTicked) {
                return;
            }

            _lastTimeTicked = currentTime;
            _timerText.text = currentTime.ToString("D2");
            _timerAnimator.SetTrigger("Tick");
        }

        public void StartTimer() {
            gameObject.SetActive(true);
            // Pushes the current value immediately instead of waiting for the next change event.
            OnRemainingTimeChangedOnClient(RoundTimeManager.Instance.RemainingTimeSyncVar);
        }

        public void StopTimer() {
            gameObject.SetActive(false);
        }
    }
}
