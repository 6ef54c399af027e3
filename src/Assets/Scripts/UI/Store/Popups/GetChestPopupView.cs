/*
 * Shows the confirmation popup for buying a chest and fills it in two stages. Show keeps the chest
 * model, the affordability flag and the callbacks, sets the title, blanks every detail element,
 * shows the popup with input disabled and asks the meta server for the chest's details. When the
 * reply arrives, OnChestDetailsReceived turns input back on and fills in the price, images, coin
 * and card ranges and guaranteed-card counts. The price and its colour come from the stored model
 * and flag, and the remaining fields come from the response.
 */
using System;
using System.Globalization;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Responses;
using MideRel.ServerComms.GameServerComms;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Cobra.Scripts.UI.Store
{
    public class GetChestPopupView : BaseStorePopupView
    {
        /// <summary>
        /// Filled with the chest name, so a chest named X gets the title "Get X?".
        /// </summary>
        private const string POPUP_TITLE_TEXT_FORMAT_STRING = "Get {0}?";

        [SerializeField, Tooltip("Chance to get coins text")]
        private TextMeshProUGUI _coinsRangeText;

        [SerializeField, Tooltip("Chance to get total cards amount text")]
        private TextMeshProUGUI _cardsRangeText;

        [SerializeField, Tooltip("Chest price text")]
        private TextMeshProUGUI _chestPriceText;

        [SerializeField, Tooltip("Chest image")]
        private Image _chestImage;

        [SerializeField, Tooltip("Currency logo image")]
        private Image _chestPriceCurrencyImage;

        [SerializeField, Tooltip("Game object of element holding info about epic guaranteed cards")]
        private GameObject _epicGuaranteedElement;

        [SerializeField, Tooltip("Text displays amount of guaranteed epic cards")]
        private TextMeshProUGUI _epicGuaranteedAmountText;

        [SerializeField, Tooltip("Game object of element holding info about legendary guaranteed cards")]
        private GameObject _legendaryGuaranteedElement;

        [SerializeField, Tooltip("Text displays amount of guaranteed legendary cards")]
        private TextMeshProUGUI _legendaryGuaranteedAmountText;

        /// <summary>
        /// Chosen by _enoughCoinsToBuy when the price text is filled in after the server replies.
        /// </summary>
        [SerializeField, Tooltip("Color used to color chest's price text when player has NOT enough coins to buy")]
        private Color _notEnoughCoinsToByTextColor;

        [SerializeField, Tooltip("Color used to color chest's price text when player has enough coins")]
        private Color _normalPriceTextColor;

        /// <summary>
        /// Both are set in Show and read later by OnChestDetailsReceived, so they hold whatever the
        /// most recent Show call stored.
        /// </summary>
        private StoreChestItemModel _chestModel;
        private bool _enoughCoinsToBuy;

        public GetChestPopupView()
        {
        }

        public void Show(StoreChestItemModel chestModel, bool enoughCoinsToBuy, Action confirmCallback, Action closeCallback = null)
        {
            _enoughCoinsToBuy = enoughCoinsToBuy;
            _chestModel = chestModel;
            _confirmCallback = confirmCallback;
            _closeCallback = closeCallback;

            // The title can be set right away because it needs only the model, not the server
            // reply.
            _popupTitleText.text = String.Format(POPUP_TITLE_TEXT_FORMAT_STRING, chestModel.ChestName);
            // Clears anything left from a chest shown earlier, so stale values are not visible
            // while the request is pending.
            ResetData();
            Show();

            // Input stays off until OnChestDetailsReceived sets it back on, so the popup cannot be
            // confirmed before its details are filled in.
            IsInputEnabled = false;
            // The chest type enum is sent as its integer value.
            MetaServerWrapper.GetChestDetails((int)chestModel.ChestType, OnChestDetailsReceived);
        }

        private void ResetData()
        {
            _coinsRangeText.text = String.Empty;
            _cardsRangeText.text = String.Empty;
            _chestPriceText.text = String.Empty;
            _chestImage.gameObject.SetActive(false);
            _epicGuaranteedElement.SetActive(false);
            _legendaryGuaranteedElement.SetActive(false);
            _chestPriceCurrencyImage.gameObject.SetActive(false);
        }

        private void OnChestDetailsReceived(Response<GetChestDetailsResponse> response)
        {
            IsInputEnabled = true;
            // Invariant culture keeps the number format independent of the device's locale
            // settings.
            _chestPriceText.text = _chestModel.Price.ToString(CultureInfo.InvariantCulture);
            _chestPriceText.color = _enoughCoinsToBuy ? _normalPriceTextColor : _notEnoughCoinsToByTextColor;
            // Each element is activated before its sprite is set, reversing what ResetData hid.
            _chestImage.gameObject.SetActive(true);
            _chestImage.sprite = MonoSingleton<SpriteManager>.instance.GetChestImage(_chestModel.ChestType);
            _chestPriceCurrencyImage.gameObject.SetActive(true);
            _chestPriceCurrencyImage.sprite = MonoSingleton<SpriteManager>.instance.GetStoreCurrencyImage(_chestModel.CurrencyType);
            
            _coinsRangeText.text = response.ResponseData.CoinsRange;
            _cardsRangeText.text = response.ResponseData.CardsRange.ToString(CultureInfo.InvariantCulture);

            // A positive count is shown as the number and zero or less as "-". For example, 2
            // gives "2" and 0 gives "-". The element is shown in both cases.
            string epicGuaranteedAmount = response.ResponseData.EpicGuaranteed > 0 ? response.ResponseData.EpicGuaranteed.ToString() : "-";
            _epicGuaranteedAmountText.text = epicGuaranteedAmount;
            _epicGuaranteedElement.SetActive(true);

            string legendaryGuaranteedAmount = response.ResponseData.LegendaryGuaranteed > 0 ? response.ResponseData.LegendaryGuaranteed.ToString() : "-";
            _legendaryGuaranteedAmountText.text = legendaryGuaranteedAmount;
            _legendaryGuaranteedElement.SetActive(true);
        }
    }
}
