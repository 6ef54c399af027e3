/*
 * Fills the gem-purchase popup for an army chest from its request. With no chest data, or a chest
 * type of None, the popup hides itself at once and sets nothing. Otherwise it shows the chest
 * sprite and the gem cost, using the warning colour when the request says the player lacks enough
 * gems. The cost is formatted with group separators, e.g. 1500 gems displays as "1,500" in a
 * culture that groups with commas.
 */
using Assets.Scripts.Lobby.Popups.Requests;
using Assets.Scripts.Managers;
using RSG;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Lobby.Popups
{
    /// <summary>
    /// Popup to display when opening an army chest with gems. Displays pertinent chest information such as type and gem cost.
    /// </summary>
    public class OpenArmyChestWithGemsPopup : BasePopup<OpenArmyChestWithGemsPopupRequest>
    {
        [SerializeField]
        private Text _gemsText;

        [SerializeField]
        private Image _chestImage;

        [SerializeField]
        private Color _normalPriceTextColor;

        [SerializeField]
        private Color _notEnoughGemsTextColor;


        public override string Name
        {
            get
            {
                return "OpenArmyChestWithGemsPopup";
            }
        }

        protected override void ShowInternal(OpenArmyChestWithGemsPopupRequest request)
        {
            // Hides without confirm and without force, as PopupManager does for popups that are
            // not shown.
            if (request.ChestData == null || request.ChestData.ChestType == Networking.Meta.Types.ChestType.None)
            {
                Hide(false, false);
                return;
            }

            _chestImage.sprite = SpriteManager.instance.GetChestImage(request.ChestData.ChestType);

            // Only the colour reflects affordability; the price is displayed either way.
            _gemsText.color = request.HasEnoughGems ? _normalPriceTextColor : _notEnoughGemsTextColor;
            _gemsText.text = request.ChestData.Gems.ToString("N0");
        }


        protected override void HideInternal()
        {
        }
    }
}
