/*
 * Shows how far the tutorial has gone: AnimateProgress maps a GameTutorialPhase to a step index,
 * turns it into a 0–1 fraction of the marker span and starts a tween once the scene with build
 * index 1 is active, waiting on activeSceneChanged if it is not. The tween runs as a coroutine on
 * a helper object and calls ProgressCallback, which moves the slider and completes every marker
 * whose position has been reached. OnDestroy removes the scene listener and stops a tween that is
 * still running.
 */
using Assets.Scripts.Tutorial.Types;
using Assets.Scripts.Utils;

using MideRel.Utils;

using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Tutorial.Progress_Bar
{
    public class TutorialProgressBar : MonoBehaviour
    {
        [SerializeField,Tooltip("The tutorial progress slider component")]
        private Slider _tutorialProgressSlider;

        [Tooltip("The tutorial progress markers")]
        [SerializeField]
        private TutorialProgressMarker[] _progressMarkers;

        private int _currentGamePhaseIndex;

        /// <summary>
        /// Read when the tween starts, not when AnimateProgress runs, so a later call made before
        /// the scene loads replaces the target.
        /// </summary>
        private float _targetProgressPercentage;

        private Coroutine _progressBarAnimationCoroutine;
        
        [SerializeField, Tooltip("The duration of the progress tween")]
        private float _progressTweenDuration = 2;
        
        [SerializeField, Tooltip("The ease type")]
        private TweenEases.EaseType _easeType = TweenEases.EaseType.easeOutExpo;

        #region Properties

        /// <summary>
        /// Complete game progress percentage is 1
        /// </summary>
        private int ProgressMarkersCount => _progressMarkers.Length - 1;

        #endregion

        private void OnDestroy()
        {
            SceneManager.activeSceneChanged -= OnActiveSceneChanged;
            
            // We need to stop this routine in case we hide the progress bar
            if (_progressBarAnimationCoroutine == null)
            {
                return;
            }
            JBMonoHelper.HelperGameObject.StopCoroutine(_progressBarAnimationCoroutine);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Maps the specific GameTutorialPhase to a specific UI tutorial phase.
        /// </summary>
        /// <param name="gameTutorialPhase">The game-tutorial phases</param>
        /// <returns></returns>
        private int GetTutorialPhaseIndex(GameTutorialPhase gameTutorialPhase)
        {
            // PlaySoldier and PlayHelicopter share step 1, and PlayMonster and Completed both map
            // to 3, which is the full bar with four markers; any other value throws.
            switch (gameTutorialPhase)
            {
                case GameTutorialPhase.New:
                    return 0;

                case GameTutorialPhase.PlaySoldier:
                case GameTutorialPhase.PlayHelicopter:
                    return 1;
                
                case GameTutorialPhase.DefendCity:
                    return 2;
                
                case GameTutorialPhase.PlayMonster:
                    return 3;

                case GameTutorialPhase.Completed:
                    return 3;

                default:
                    throw new ArgumentOutOfRangeException(nameof(gameTutorialPhase), gameTutorialPhase, null);
            }
        }

        /// <summary>
        /// Increments the progress UI element to the given current tutorial phase
        /// </summary>
        /// <param name="gameTutorialPhase">the current tutorial phase</param>
        public void AnimateProgress(GameTutorialPhase gameTutorialPhase)
        {
            gameObject.SetActive(true);
            _currentGamePhaseIndex = GetTutorialPhaseIndex(gameTutorialPhase);
            // Example: 4 markers give 3 spans; DefendCity is step 2, so the target is 2/3 ≈ 0.67.
            // Clamp01 caps steps beyond the last marker at 1.
            _targetProgressPercentage = Mathf.Clamp01((float) _currentGamePhaseIndex / ProgressMarkersCount);

            // No need to animate to zero
            if (_targetProgressPercentage.Equals(0))
            {
                // Step 0 skips the tween, so the slider and markers keep their current values,
                // though the bar has already been made visible.
                return;
            }

            if (SceneManager.GetActiveScene().buildIndex == 1)
            {
                StartAnimating();
            }
            else
            {
                // OnActiveSceneChanged starts the tween once scene 1 becomes active and then
                // unsubscribes.
                SceneManager.activeSceneChanged += OnActiveSceneChanged;
            }
        }

        private void StartAnimating()
        {
            // Runs on the helper object rather than this one, so deactivating this object through
            // Hide does not stop it; OnDestroy stops it instead.
            _progressBarAnimationCoroutine = 
                JBMonoHelper.HelperGameObject.StartCoroutine(InternalAnimateProgressBar(_targetProgressPercentage));
        }

        private void OnActiveSceneChanged(Scene arg0, Scene scene)
        {
            if (scene.buildIndex != 1)
            {
                return;
            }
            
            SceneManager.activeSceneChanged -= OnActiveSceneChanged;
            StartAnimating();
        }

        private IEnumerator InternalAnimateProgressBar(float progressPercentage)
        {
            // Always starts from 0, so every call refills the bar from empty up to the target over
            // _progressTweenDuration seconds with _easeType.
            yield return FastTween.Tween(0, 
                progressPercentage, _progressTweenDuration, ProgressCallback, _easeType);
            
             // Cleared so that OnDestroy does not try to stop a coroutine that has already
             // finished.
             _progressBarAnimationCoroutine = null;
        }

        private void ProgressCallback(float percentage)
        {
            _tutorialProgressSlider.value = percentage;
            // Example with 4 markers at 0.5: the thresholds are 0, 0.33, 0.67 and 1, so markers 0
            // and 1 are completed. Here markers are only ever set, never cleared.
            for (int i = 0; i < _progressMarkers.Length; i++)
            {
                var progress =  (float) i / ProgressMarkersCount;
                if (progress <= percentage)
                {
                    _progressMarkers[i].SetCompletion(true);
                }
            }
        }
    }
}
