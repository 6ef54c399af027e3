/*
 * Shows one leaderboard row from an item model, hiding the row when the model is null, so empty
 * slots in a fixed-size board disappear. The score uses the N0 format, which adds group separators
 * for the current culture, so 12345 becomes "12,345" in US English.
 */
using Assets.Scripts.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.ScoreScreen
{
    public class ScoreScreenLeaderboardsItemView : MonoBehaviour
    {
        [SerializeField, Tooltip("Unit image")]
        private Image _unitImage;

        [SerializeField, Tooltip("Unit nickname")]
        private TextMeshProUGUI _nickNameText;

        [SerializeField, Tooltip("Score text")]
        private TextMeshProUGUI _scoreText;

        [SerializeField, Tooltip("Refference to background image")]
        private Image _backgroundImage;

        [SerializeField, Tooltip("Color used to display remote players")]
        private Color _remotePlayerColor;

        [SerializeField, Tooltip("Color used to display local player")]
        private Color _localPlayerColor;


        public void ApplyModel(ScoreScreenLeaderboardsItemModel model)
        {
            if (model == null)
            {
                gameObject.SetActive(false);
                return;
            }

            gameObject.SetActive(true);

            _unitImage.sprite = ScoreScreenSpriteManager.instance.GetUnitImage(model.Unit);
            _nickNameText.text = model.Nickname;
            _scoreText.text = model.Score.ToString("N0");
            // The local player's row gets its own background color, separate from other players'
            // rows.
            _backgroundImage.color = model.IsLocalPlayer ? _localPlayerColor : _remotePlayerColor;
        }
    }
}
