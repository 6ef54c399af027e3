/*
 * Fills a chest card from a StoreChestItemModel with the chest sprite for its chest type, the
 * chest name, the currency icon and the price. UpdateData runs after the base class on both
 * ApplyModel and model change, so price color and price text are refreshed together.
 */
using System.Globalization;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta.Objects.Store;
using Assets.Scripts.Types;
using Cobra.Scripts.UI.Store;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Cobra.Scripts.UI.Store {
	public class StoreChestItemView : BaseStoreItemView {
		[SerializeField] [Tooltip("Image component displays chest image")] private Image _chestImage;
		[SerializeField] [Tooltip("Text displays player's arena")] private TextMeshProUGUI _arenaText;
		[Tooltip("Text displays chest's name")]
		[SerializeField] private TextMeshProUGUI _chestNameText;
		[SerializeField] [Tooltip("Currency logo image")] private Image _purchaseCurrencyTypeImage;


		public override void ApplyModel(BaseStoreItemModel itemModel) {
			base.ApplyModel(itemModel);
			UpdateData();
		}

		protected override void OnModelChanged() {
			base.OnModelChanged();
			UpdateData();
		}

		private void UpdateData() {
			// Expects a StoreChestItemModel; other model types cast to null.
			var model = Model as StoreChestItemModel;

			_chestImage.sprite = MonoSingleton<SpriteManager>.instance.GetChestImage(model.ChestType);
			_chestNameText.text = model.ChestName;
			_purchaseCurrencyTypeImage.sprite = MonoSingleton<SpriteManager>.instance.GetStoreCurrencyImage(model.CurrencyType);
			// Invariant culture gives plain digits without group separators, so 1500 shows as
			// 1500, unlike the n0 format used by the ability card.
			_itemPriceText.text = string.Format("{0}", model.Price.ToString(CultureInfo.InvariantCulture));
		}

		public void ItemViewClick() {
			Model.RequestPurchase(_selfRectTransform.position);
		}
	}
}
