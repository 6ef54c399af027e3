/*
 * Vertical swipe direction, with None as the zero default.
 */
namespace Assets.Scripts.UI.RoundEnd.New
{
  public enum VerticalSwipeDirection
  {
    None,
    BottomToTop,
    TopToBottom
  }
}
