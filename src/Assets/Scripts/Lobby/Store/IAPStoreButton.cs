/*
 * Buys an IAP package by passing only its Id to StoreManager, marked as started from the store.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta.Objects.Store;
using Types;

namespace Assets.Scripts.Lobby.Store
{
    public class IAPStoreButton : BaseStoreButton<IapStorePackageData>
    {
        protected override void Purchase()
        {
            StoreManager.IapPurchase(BaseStorePackageData.Id, TriggeredByType.Store);
        }
    }
}
