/*
 * Fills a gems pack card from a StoreGemsItemModel with the currency icon, the model's
 * preformatted price string, the package name, the amount text and an image chosen by amount.
 */
using System.Globalization;
using Assets.Scripts.Managers;
using Cobra.Scripts.UI.Store;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Cobra.Scripts.UI.Store {
    public class StoreGemsItemView : BaseStoreItemView {
        [SerializeField] [Tooltip("Gems image")] private Image _gemsItemImage;
        [SerializeField] [Tooltip("Currency logo image")] private Image _currencyLogoImage;
        [SerializeField] [Tooltip("Text component holding package name")] private TextMeshProUGUI _packageNameText;
        [Tooltip("Text represents gems amount in current package")]
        [SerializeField] private TextMeshProUGUI _gemsAmountText;

        public override void ApplyModel(BaseStoreItemModel itemModel) {
            base.ApplyModel(itemModel);
            UpdateData();
        }


        /// <summary>
        /// Only UpdateData runs here; the base override that recolors the price is not called, so
        /// the price color stays as set in ApplyModel.
        /// </summary>
        protected override void OnModelChanged() {
            UpdateData();
        }

        private void UpdateData() {
            var gemsModel = Model as StoreGemsItemModel;

            // The currency type and the amount used for the icon and image are read through the
            // base Model; the other values come from the cast model.
            _currencyLogoImage.sprite = MonoSingleton<SpriteManager>.instance.GetStoreCurrencyImage(Model.CurrencyType);
            _itemPriceText.text = gemsModel.FormatedPrice;
            _packageNameText.text = gemsModel.GemsPackageName;

            _gemsItemImage.sprite = MonoSingleton<SpriteManager>.instance.GetStoreGemsImageForAmount(Model.Amount);
            _gemsAmountText.text = gemsModel.Amount.ToString(CultureInfo.InvariantCulture);
        }

        public void ItemViewClick() {
            Model.RequestPurchase(_selfRectTransform.position);
        }
    }
}
