using Assets.Scripts.Lobby.Popups.Requests;
using Assets.Scripts.Managers;
using Assets.Scripts.Utils;
using RSG;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Lobby.Popups
{
    /// <summary>
    /// Popup to notify the player of a new level and the chest they received for it.
    /// </summary>
    public class LevelupPopup : BasePopup<LevelupPopupRequest>
    {
        /// <summary>
        /// The text indicating the player's new level
        /// </summary>
        [Tooltip("The text indicating the player's new level")]
        [SerializeField]
        private Text _levelText;

        /// <summary>
        /// The Image component displaying the received chest type
        /// </summary>
        [Tooltip("The Image component displaying the received chest type")]
        [SerializeField]
        private Image _chestTypeImage;

        /// <summary>
        /// The Text component indicating the type of chest
        /// </summary>
        [Tooltip("The Text component indicating the type of chest")]
        [SerializeField]
        private Text _chestTypeText;

        /// <summary>
        /// The GameObject used for justification of the shared button element in
        /// relation to non-shared popup components
        /// </summary>
        [Tooltip("The GameObject used for justification of the shared button element in relation to non-shared popup components")]
        [SerializeField]
        private GameObject _buttonSpacePlaceholder;

        /// <summary>
        /// N0 adds group separators and no decimals, so 1234 becomes "Level 1,234" in cultures that
        /// use commas.
        /// </summary>
        private readonly string LevelTextFormat = "Level {0:N0}";

        public override string Name
        {
            get
            {
                return "LevelupPopup";
            }
        }

        protected override void ShowInternal(LevelupPopupRequest request)
        {
            _levelText.text = string.Format(LevelTextFormat, request.Level);
            // The display name gets " Chest" appended, and the image comes from the same chest
            // type.
            _chestTypeText.text = string.Format("{0} Chest", DisplayNameManager.instance.GetChestName(request.ChestType));
            _chestTypeImage.sprite = SpriteManager.instance.GetChestImage(request.ChestType);

            // The placeholder is active only with a Confirm button, keeping room for the shared
            // confirm button beside this popup's own elements.
            _buttonSpacePlaceholder.SetActive(request.ButtonType == PopupButtonType.Confirm);
        }

        protected override void HideInternal()
        {
        }
    }
}
