/*
 * How an out-of-range tap is resolved: cancel it, or pick the nearest target.
 */
namespace Assets.Scripts.Types
{
  public enum OutOfRangeTapResolveType
  {
    Cancel,
    SelectedNearestTarget,
  }
}
