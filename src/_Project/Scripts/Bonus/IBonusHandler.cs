/*
 * Something that applies a bonus when given one.
 */
namespace Assets.Scripts.Bonus
{
  public interface IBonusHandler
  {
    void ActivateBonus(IBonus bonus);
  }
}
