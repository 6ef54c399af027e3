namespace Cobra.Scripts.UI.Store
{
  // The store's item groups (and the group to scroll to, None for none).
  public enum StoreItemType
  {
    None,
    Chest,
    Coins,
    Gems,
    Ability
  }
}
