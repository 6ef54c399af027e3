/*
 * Navigation data for a promotional popup, carrying the in-game redirection the popup should lead
 * to.
 */
using Assets.Scripts.UI.PromotionalPopup;

namespace Assets.Scripts.UI.MetaTopBar
{
	public class PromoPopupNavigationData : ScreenNavigationData
	{
		// =====================================================
		// Public Properties
		// =====================================================

		public InGameRedirectionType TargetRedirection { get; private set; }

		// =====================================================
		// Init
		// =====================================================

		public PromoPopupNavigationData(InGameRedirectionType redirectionType)
			: base(NavigationTrigger.PromoPopup)
		{
			// The private setter keeps the target fixed after construction.
			TargetRedirection = redirectionType;
		}
	}
}
