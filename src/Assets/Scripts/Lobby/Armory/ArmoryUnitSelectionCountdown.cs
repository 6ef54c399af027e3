/*
 * Shows a countdown for the unit selection phase and hides itself when the countdown ends.
 */
using UnityEngine;

namespace Assets.Scripts.Lobby.Armory
{
    public class ArmoryUnitSelectionCountdown : MonoBehaviour
    {
        [SerializeField]
        private TimerText _selectionDurationText;

        /// <summary>
        /// A duration of zero or less hides the panel without starting a countdown.
        /// </summary>
        public void Show(float duration)
        {
            if (duration > 0)
            {
                gameObject.SetActive(true);

                _selectionDurationText.StartCountdown(duration, () =>
                {
                    gameObject.SetActive(false);
                }, true, 0.2f, 0.8f);
            }
            else
            {
                gameObject.SetActive(false);
            }
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
