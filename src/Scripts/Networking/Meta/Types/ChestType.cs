/*
 * Chest kinds; None is 0, Tutorial is 9 and LootGoblin is fixed at 999.
 */
namespace Assets.Scripts.Networking.Meta.Types
{
  public enum ChestType
  {
    None,
    Free,
    Basic,
    Common,
    Epic,
    Legendary,
    Rare,
    Crown,
    Monster,
    Tutorial,

    LootGoblin = 999,
  }
}
