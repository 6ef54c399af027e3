using Cobra.Scripts.UI.Store;

namespace Assets.Scripts.Networking.Meta.Objects.IAP {

    // One animation to play after a promotional purchase: a balance change or an opened chest.
    public class PromotionalPurchaseAnimationQueueItem {

        public PromotionalPurchaseAnimationQueueItem(StoreAnimationType animationType, int purchasedResourceAmount) {
            AnimationType = animationType;
            PurchasedResourceAmount = purchasedResourceAmount;
        }

        public PromotionalPurchaseAnimationQueueItem(ChestData chestData) {
            ChestData = chestData;
        }

        public StoreAnimationType AnimationType { get; private set; }

        public int PurchasedResourceAmount { get; private set; }

        public ChestData ChestData { get; private set; }

        public bool IsChestAnimation => ChestData != null;
    }
}
