/*
 * Base navigation data that records only which trigger started the navigation.
 */
namespace Assets.Scripts.UI.MetaTopBar
{
	public class ScreenNavigationData
	{
		public NavigationTrigger Trigger { get; private set; }

		public ScreenNavigationData(NavigationTrigger trigger)
		{
			Trigger = trigger;
		}
	}
}
