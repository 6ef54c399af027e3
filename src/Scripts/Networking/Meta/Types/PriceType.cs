/*
 * The currency a price is paid in: Gems (0) or Coins (1).
 */
namespace Assets.Scripts.Networking.Meta.Types
{
  public enum PriceType
  {
    Gems,
    Coins
  }
}
