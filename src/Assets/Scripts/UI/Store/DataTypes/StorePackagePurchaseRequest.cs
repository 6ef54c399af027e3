/*
 * Pairs a store item model with its view's screen position; the Vector2 argument is stored as a
 * Vector3 whose z is 0.
 */
using UnityEngine;

namespace Cobra.Scripts.UI.Store.DataTypes
{
  public class StorePackagePurchaseRequest {
    public BaseStoreItemModel ItemModel { get; private set; }
    public Vector3 ViewPosition { get; private set; }

    public StorePackagePurchaseRequest(BaseStoreItemModel itemModel, Vector2 viewPosition) {
      ItemModel = itemModel;
      ViewPosition = viewPosition;
    }
  }
}
