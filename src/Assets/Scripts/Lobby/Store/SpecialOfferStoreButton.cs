/*
 * A button for a special-offer package. Its Setup matches the internal store button: the base
 * builds the title, then the label shows the price with its price type. A click goes through
 * StoreManager's special-offer purchase and passes the whole package.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta.Objects.Store;
using UnityEngine;
using Types;

namespace Assets.Scripts.Lobby.Store
{
    public class SpecialOfferStoreButton : BaseStoreButton<InternalStorePackageData>
    {
        public override void Setup(InternalStorePackageData baseStorePackageData)
        {
            base.Setup(baseStorePackageData);
            
            var internalPackageData = baseStorePackageData;
            if (internalPackageData == null)
            {
                Debug.LogError("Tried to Setup InternalStorePackageData but package data is null");
                return;
            }
             
            // With Price 250, the label reads "250 " followed by the PriceType's text.
            string priceMessage = string.Format("{0} {1}", internalPackageData.Price, internalPackageData.PriceType);
            SetPrice(priceMessage);
        }

        protected override void Purchase()
        {
            StoreManager.InternalSpecialOfferPurchase(BaseStorePackageData, true, TriggeredByType.Store);
        }
    }
}
