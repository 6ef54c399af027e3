/*
 * Lays out a store group's items across two row parents, instantiating one view per item and
 * indexing the views by item Id.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Cobra.Scripts.UI.Store
{
    //---------------------------------------------------------------------
    // store group view for 6 elements with two rows of 3 elems
    //---------------------------------------------------------------------
    public class StoreItems6GroupView : BaseStoreItemsGroupView
    {
        [Tooltip("Parent for elements sitting in first row")]
        [SerializeField]
        private RectTransform _row1ParentTransform;
        [Tooltip("Parent for elements sitting in second row")]
        [SerializeField]
        private RectTransform _row2ParentTransform;

        private IDictionary<string, BaseStoreItemView> _itemViews = new Dictionary<string, BaseStoreItemView>();

        protected override void DisplayItems(IList<BaseStoreItemModel> items)
        {
            // Only the lookup is cleared; existing item views under the rows are left in place.
            _itemViews.Clear();

            for (int i = 0; i < items.Count; i++)
            {
                // Indices 0-2 go to the first row and all later ones to the second, so eight items
                // put five in row two.
                var parent = i < 3 ? _row1ParentTransform : _row2ParentTransform;
                var item = items[i];

                var itemView = InstantiateStoreItem(parent, item.ItemType);
                if (itemView == null)
                {
                    // Flags the group as failed and stops; items already added stay in place and
                    // in the lookup.
                    HasErrors = true;
                    break;
                }

                itemView.ApplyModel(item);
                // Add throws ArgumentException if two items share an Id.
                _itemViews.Add(item.Id, itemView);
            }
        }
    }
}
