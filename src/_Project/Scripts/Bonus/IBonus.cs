/*
 * Bonus kinds, and an interface that gives a bonus's kind and amount.
 */
namespace Assets.Scripts.Bonus
{
  public enum BonusType
  {
    Health,
    Score,
    Speed
  }

  public interface IBonus
  {
    BonusType Type { get; }
    float Amount { get; }
  }
}
