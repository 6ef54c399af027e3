/*
 * Places one card per item model under a single content parent, in list order.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Cobra.Scripts.UI.Store {
	public class StoreItems3Or5GroupView : BaseStoreItemsGroupView {
		[Tooltip("Parent for elements")]
		[SerializeField] private RectTransform _groupContentParentTransform;
		
		private IDictionary<string, BaseStoreItemView> _itemViews = new Dictionary<string, BaseStoreItemView>();
		
		
		/// <summary>
		/// Builds one card per model. The first card that fails to build sets HasErrors and stops
		/// the loop, so later items get no card. Add throws on a duplicate id.
		/// </summary>
		protected override void DisplayItems(IList<BaseStoreItemModel> items) {
			_itemViews.Clear();
			foreach (var storeItemModel in items) {
				var itemView = InstantiateStoreItem(_groupContentParentTransform, storeItemModel.ItemType);
				if (itemView == null) {
					HasErrors = true;
					break;
				}
				itemView.ApplyModel(storeItemModel);
				_itemViews.Add(storeItemModel.Id, itemView);
			}
		}
	}
}
