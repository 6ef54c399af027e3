/*
 * Store-opening navigation payload whose trigger is always CurrencyButton; callers supply only the
 * store type.
 */
using Cobra.Scripts.UI.Store;

namespace Assets.Scripts.UI.MetaTopBar
{
    public class CurrencyButtonNavigationData : BaseOpenStoreNavigationData
    {
        public CurrencyButtonNavigationData(StoreItemType storeType) : base(NavigationTrigger.CurrencyButton, storeType)
        {
        }
    }
}
