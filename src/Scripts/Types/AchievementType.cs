/*
 * Achievement kinds, from MostDamage (0) to TopMonster (3).
 */
namespace Assets.Scripts.Types
{
  public enum AchievementType
  {
    MostDamage,
    NearestMonster,
    HighestAccuracy,
    TopMonster
  }
}
