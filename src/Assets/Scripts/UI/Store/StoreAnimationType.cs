namespace Cobra.Scripts.UI.Store
{
  public enum StoreAnimationType
  {
    Coins,
    Gems
  }
}
