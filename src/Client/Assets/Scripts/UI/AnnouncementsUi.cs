/*
 * Shows the end-of-round overlay. On a round-over notification it plays the end sound and waits
 * _appearDelay. It then activates the victory, defeat or game-over containers, fades in the
 * matching images, and hides them all once the score-screen delay has passed. Monster players get
 * defeat or game-over from their objective star count instead of from the team result.
 */
using System;
using System.Collections;
using Assets.Scripts.Data;
using Assets.Scripts.Game.Objectives;
using Assets.Scripts.Managers;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI
{
    public partial class AnnouncementsUi : MonoBehaviour
    {
        // [NOTE] Monsters will receive a stars notification, and the rest of the game-modes, GAME OVER or DEFEAT, depending on if they achieved the objective or not
        private const int MAX_STARS_AMOUNT = 3;
        /// <summary>
        /// Monster stars map to overlays: 0 shows defeat, 1 or 2 show game over, and 3 shows
        /// neither.
        /// </summary>
        private const int MIN_STARS_AMOUNT = 0;
        
        [Tooltip("The gameobject displaying the Victory Overlay")]
        [SerializeField] private GameObject _victoryVisualsContainer;
        [Tooltip("The gameobject displaying the Defeat Overlay")]
        [SerializeField] private GameObject _defeatVisualsContainer;
        [Tooltip("The gameobject displaying the Game Over Overlay")]
        [SerializeField] private GameObject _gameOverVisualsContainer;
        
        /// <summary>
        /// Cached once in Awake from each container's children. The game-over container has no
        /// cached images, so it appears without a fade.
        /// </summary>
        private Image[] _victoryVisualsImages;
        private Image[] _defeatVisualsImages;

        [SerializeField]
        [Tooltip("The desired duration of visual's fade in and fade out in seconds")]
        private float _fadeDuration = .6f;
        [SerializeField]
        [Range(0f, 10f)]
        [Tooltip("How long to delay the appearance of announcements")]
        private float _appearDelay = 3f;
        
        private void Awake()
        {
            _victoryVisualsImages = _victoryVisualsContainer.GetComponentsInChildren<Image>();
            _defeatVisualsImages = _defeatVisualsContainer.GetComponentsInChildren<Image>();
            RegisterEventListener();
        }

        private void OnDestroy()
        {
            ClearEventListeners();
        }

        private void OnRoundOverClient(RoundOverData roundOverData)
        {
            // DelayScoreScreen is the total time from round over to hiding, and it includes
            // _appearDelay.
            StartCoroutine(Show(roundOverData.DidMyTeamWin, roundOverData.DelayScoreScreen));
        }

        private IEnumerator Show(bool didMyTeamWin, float duration)
        {
            // The sound is given the same delay so it starts together with the visuals.
            MonoSingleton<SoundManager>.instance.PlayEndSound(didMyTeamWin, _appearDelay);
            yield return new WaitForSeconds(_appearDelay);
            // Victory visibility depends only on the team result, in both branches below.
            _victoryVisualsContainer.SetActive(didMyTeamWin);

            if (PlayerControllerClient.Me != null && PlayerControllerClient.Me.LastUnitType.IsMonsterUnitType())
            {
                int starsAmount = GameObjectiveNetworkSyncronizer.Instance.MonsterObjectiveStepProgress;
                _defeatVisualsContainer.SetActive(starsAmount == MIN_STARS_AMOUNT);
                _gameOverVisualsContainer.SetActive(starsAmount > MIN_STARS_AMOUNT && starsAmount < MAX_STARS_AMOUNT);
            }
            else
            {
                _defeatVisualsContainer.SetActive(!didMyTeamWin);
                _gameOverVisualsContainer.SetActive(false);
            }
            
            // The choice follows the team result only, so a monster player with stars still fades
            // the defeat or victory images.
            Image[] images = !didMyTeamWin ? _defeatVisualsImages : _victoryVisualsImages;
            
            foreach (Image image in images)
            {
                StartCoroutine(FastTween.FadeUiImage(image, 0, 1, _fadeDuration));
            }

            // The remaining display time: a DelayScoreScreen of 8 s with _appearDelay of 3 s keeps
            // the overlay up for 5 s.
            yield return new WaitForSeconds(duration - _appearDelay);
            
            _victoryVisualsContainer.SetActive(false);
            _defeatVisualsContainer.SetActive(false);
            _gameOverVisualsContainer.SetActive(false);
        }
        
        private void Hide()
        {
            // Cancels a pending Show and any running image fades before deactivating the
            // containers.
            StopAllCoroutines();
            _victoryVisualsContainer.SetActive(false);
            _defeatVisualsContainer.SetActive(false);
        }
    }
}
