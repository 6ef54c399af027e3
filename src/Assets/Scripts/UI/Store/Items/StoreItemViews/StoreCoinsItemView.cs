/*
 * Fills a coins pack card with the currency icon, price, pack name, amount, and a pile image that
 * SpriteManager picks from the amount. Both ApplyModel and model change events run UpdateData
 * after the base class recolors the price.
 */
using System.Globalization;
using Assets.Scripts.Managers;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Cobra.Scripts.UI.Store {
	public class StoreCoinsItemView : BaseStoreItemView {

		[Tooltip("Image displays pile of coins")]
		[SerializeField] private Image _cashItemImage;
		[SerializeField] [Tooltip("Currency logo image")] private Image _currencyLogoImage;
        [SerializeField] [Tooltip("Text component displays pack's names")] private TextMeshProUGUI _coinsPackNameText;
		[Tooltip("Text represents coins amount in current package")]
		[SerializeField] private TextMeshProUGUI _coinsAmountText;

		public override void ApplyModel(BaseStoreItemModel itemModel) {
			base.ApplyModel(itemModel);
			UpdateData();
		}

		protected override void OnModelChanged() {
			base.OnModelChanged();
			UpdateData();
		}

		private void UpdateData() {
			// Expects a StoreCoinsItemModel; other model types cast to null.
			var model = Model as StoreCoinsItemModel;
			_currencyLogoImage.sprite = MonoSingleton<SpriteManager>.instance.GetStoreCurrencyImage(model.CurrencyType);
            // Price and amount use invariant culture, so 25000 is shown as 25000 with no
            // separators.
            _itemPriceText.text = model.Price.ToString(CultureInfo.InvariantCulture);
			
			_cashItemImage.sprite = MonoSingleton<SpriteManager>.instance.GetStoreCoinsImageForAmount(model.Amount);
            _coinsPackNameText.text = model.CoinsPackName;
			_coinsAmountText.text = model.Amount.ToString(CultureInfo.InvariantCulture);
		}

		public void ItemViewClick() {
			Model.RequestPurchase(_selfRectTransform.position);
		}
	}
}
