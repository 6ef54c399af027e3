/*
 * The side that won a round: Army (0) or Monster (1).
 */
namespace Assets.Scripts.UI.RoundEnd
{
  public enum RoundWinnerType
  {
    Army,
    Monster
  }
}
