/*
 * Navigation data for the army chest button, which opens the store at the given item type.
 */
using Cobra.Scripts.UI.Store;

namespace Assets.Scripts.UI.MetaTopBar
{
	public class OpenArmyChestButtonNavigationData : BaseOpenStoreNavigationData
	{
		public OpenArmyChestButtonNavigationData(StoreItemType storeType)
			: base(NavigationTrigger.OpenArmyChestButton, storeType)
		{
		}
	}
}
