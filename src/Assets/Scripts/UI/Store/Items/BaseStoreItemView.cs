/*
 * Base for store item cards: ApplyModel stores the model, subscribes to its ModelChanged event and
 * colors the price text by whether the player can afford the item. Later change events recolor it,
 * and OnDestroy unsubscribes. Subclasses extend ApplyModel and OnModelChanged to fill their own
 * fields.
 */
using Assets.Scripts.Managers;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Cobra.Scripts.UI.Store {
	public abstract class BaseStoreItemView : MonoBehaviour {
		[Tooltip("The color used to color item's price when player can buy this item")]
		[SerializeField] private Color _enoughResourcesToBuyColor;
		[Tooltip("The color used to color item's price when player has no enough resource to buy this item")]
		[SerializeField] private Color _notEnoughResourcesToBuyColor;

		[Tooltip("Text displays item's price")]
		[SerializeField] protected TextMeshProUGUI _itemPriceText;

		/// <summary>
		/// Cached in Awake; its world position is passed along with purchase requests.
		/// </summary>
		protected RectTransform _selfRectTransform;

		protected BaseStoreItemModel Model { get; set; }

		private void Awake() {
			_selfRectTransform = GetComponent<RectTransform>();
		}

		private void OnDestroy() {
			if (Model != null) {
				Model.ModelChanged -= OnModelChanged;
			}
		}

		/// <summary>
		/// The model should not be null, because SetPriceColor reads it even when the subscription
		/// is skipped.
		/// </summary>
		public virtual void ApplyModel(BaseStoreItemModel model) {
			Model = model;
			if (Model != null) {
				Model.ModelChanged += OnModelChanged;
			}
			SetPriceColor();
		}

		private void SetPriceColor() {
			_itemPriceText.color = !Model.HasEnoughResourceToBuy ? _notEnoughResourcesToBuyColor : _enoughResourcesToBuyColor;
		}

		public void ItemViewClicked(BaseStoreItemModel model) {
			Model.RequestPurchase(_selfRectTransform.position);
		}

		protected virtual void OnModelChanged() {
			SetPriceColor();
		}
	}
}
