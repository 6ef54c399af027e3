/*
 * Score indication kinds: Score, Kill, or Destroy, valued 0 to 2.
 */
namespace Assets.Scripts.UI.ScoreIndication
{
  public enum ScoreIndicationType
  {
    Score,
    Kill,
    Destroy
  }
}
