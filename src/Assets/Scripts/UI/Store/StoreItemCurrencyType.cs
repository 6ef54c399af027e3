namespace Cobra.Scripts.UI.Store
{
  // What a store item is paid with. Coins and Ionapp are the names some files use for Cash and Iap.
  public enum StoreItemCurrencyType
  {
    Cash,
    Gems,
    Iap,

    Coins = Cash,
    Ionapp = Iap
  }
}
