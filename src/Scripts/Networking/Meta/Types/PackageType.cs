/*
 * Store package contents, with None as the zero default.
 */
namespace Assets.Scripts.Networking.Meta.Types
{
  public enum PackageType
  {
    None,
    Gems,
    Coins,
    Chest,
    Ability
  }
}
