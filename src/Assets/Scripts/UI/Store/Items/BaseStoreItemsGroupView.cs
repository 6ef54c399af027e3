/*
 * Base for a store section that shows a title and a set of item cards. ApplyModel stores the group
 * model, sets the title and hands the item list to the subclass's DisplayItems, which calls
 * InstantiateStoreItem once per card. The card prefab is chosen by item type from four serialized
 * prefabs. A missing prefab makes InstantiateStoreItem log an error and return null.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Cobra.Scripts.UI.Store {
	public abstract class BaseStoreItemsGroupView : MonoBehaviour {
		[Tooltip("Prefab represents chest item")]
		[SerializeField] protected GameObject _chestItemPrefab;
		[Tooltip("Prefab represents ability item")]
		[SerializeField] protected GameObject _abilityItemPrefab;
		[Tooltip("Prefab represents coins item")]
		[SerializeField] protected GameObject _coinsItemPrefab;
		[Tooltip("Prefab represents gems item")]
		[SerializeField] protected GameObject _gemsItemPrefab;

		[Tooltip("Text displays group's title")]
		[SerializeField] private TextMeshProUGUI _groupTitleText;
		[SerializeField] protected Transform _groupTitleTransform;

		protected StoreItemsGroupModel Model { get; private set; }
		public IDictionary<string, BaseStoreItemView> ItemViews => _itemViews;
		/// <summary>
		/// Subclasses set this to true when a card could not be built.
		/// </summary>
		public bool HasErrors { get; protected set; }
		public Transform GroupTitleTransform => _groupTitleTransform;

		private IDictionary<string, BaseStoreItemView> _itemViews = new Dictionary<string, BaseStoreItemView>();


		public void ApplyModel(StoreItemsGroupModel model) {
			Model = model;
			_groupTitleText.text = model.Title;
			DisplayItems(model.Items);
		}

		/// <summary>
		/// Creates a card of the given type under the parent and returns its BaseStoreItemView, or
		/// null when no prefab is assigned for that type.
		/// </summary>
		protected BaseStoreItemView InstantiateStoreItem(RectTransform parentForCreatedItem, StoreItemType type) {

			var prefabForItem = GetPrefabForItemOfType(type);
			if (prefabForItem == null) {
				Debug.LogError("Error has occured during nstantiating store item. Can't find prefab for item of type " + type);
				return null;
			}

			var newItemGameObj = Instantiate(prefabForItem);
			if (newItemGameObj == null) {
				Debug.LogError("Error has occured during nstantiating store item. Can't find prefab for item of type " + type);
				return null;
			}

			var itemViewRectTransform = newItemGameObj.GetComponent<RectTransform>();
			// Passing false makes the card take the prefab's local position, rotation and scale
			// relative to the new parent, instead of keeping its world placement.
			itemViewRectTransform.SetParent(parentForCreatedItem, false);
			return newItemGameObj.GetComponent<BaseStoreItemView>();
		}

		/// <summary>
		/// A type without a case, or a prefab field left empty in the inspector, yields null.
		/// </summary>
		private GameObject GetPrefabForItemOfType(StoreItemType type) {
			GameObject prefabForItem = null;

			switch (type) {
				case StoreItemType.Chest:
					prefabForItem = _chestItemPrefab;
					break;
				case StoreItemType.Coins:
					prefabForItem = _coinsItemPrefab;
					break;
				case StoreItemType.Ability:
					prefabForItem = _abilityItemPrefab;
					break;
				case StoreItemType.Gems:
					prefabForItem = _gemsItemPrefab;
					break;
				default:
					break;
			}

			return prefabForItem;
		}

		protected abstract void DisplayItems(IList<BaseStoreItemModel> items);
	}
}
