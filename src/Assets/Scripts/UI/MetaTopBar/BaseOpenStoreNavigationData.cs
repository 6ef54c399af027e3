/*
 * Base navigation payload that carries which store item type to open, along with the trigger
 * handed to the base class.
 */
using Cobra.Scripts.UI.Store;

namespace Assets.Scripts.UI.MetaTopBar
{
    public abstract class BaseOpenStoreNavigationData : ScreenNavigationData
    {
        protected BaseOpenStoreNavigationData(NavigationTrigger navigationTrigger, StoreItemType storeType) : base(navigationTrigger)
        {
            StoreTypeToOpen = storeType;
        }
        public StoreItemType StoreTypeToOpen { get; private set; }
    }
}
