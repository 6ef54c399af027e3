/*
 * What caused a meta screen navigation, such as a top bar button.
 */
namespace Assets.Scripts.UI.MetaTopBar
{
  public enum NavigationTrigger
  {
    TopBarButton,
    PromoPopup,
    CurrencyButton,
    OpenArmyChestButton
  }
}
