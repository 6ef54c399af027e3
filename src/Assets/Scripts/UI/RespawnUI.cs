using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI
{
    /// <summary>
    /// The death screen of the in-game UI: counts down the seconds until the local player respawns (GameUIManager).
    /// </summary>
    public class RespawnUI : MonoBehaviour
    {
        [SerializeField, Tooltip("The root object of the death screen")]
        private GameObject _screen;

        [SerializeField, Tooltip("The text displaying the seconds left until respawn")]
        private Text _countdownText;

        private float _respawnTime;
        private bool _isCountingDown;

        public void StartCountdown(int time)
        {
            _respawnTime = Time.time + time;
            _isCountingDown = true;
            SetScreenActive(true);
            UpdateCountdownText();
        }

        public void StopCountdown()
        {
            _isCountingDown = false;
            SetScreenActive(false);
        }

        private void Update()
        {
            if (!_isCountingDown)
            {
                return;
            }

            UpdateCountdownText();
            if (Time.time >= _respawnTime)
            {
                _isCountingDown = false;
            }
        }

        private void UpdateCountdownText()
        {
            if (_countdownText != null)
            {
                _countdownText.text = Mathf.CeilToInt(Mathf.Max(0f, _respawnTime - Time.time)).ToString();
            }
        }

        private void SetScreenActive(bool isActive)
        {
            if (_screen != null)
            {
                _screen.SetActive(isActive);
            }
        }
    }
}
