/*
 * Ways a popup can close, from a confirm click to a forced close.
 */
namespace Assets.Scripts.Types
{
  public enum PopupTerminationType
  {
    ConfirmClicked,
    CloseClicked,
    BackgroundClicked,
    Timeout,
    ForcefullyClosed
  }
}
