/*
 * Popup button layouts and the popup contract: show a popup from a request with an out promise, or
 * hide it as confirmed, optionally by force.
 */
using Assets.Scripts.Lobby.Popups.Requests;
using RSG;

namespace Assets.Scripts.Lobby.Popups
{
  public enum PopupButtonType
  {
    None,
    Confirm,
    YesNo,
  }

  public interface IPopup
  {
    bool TryShow(BasePopupRequest request, out IPromise promise);
    void Hide(bool isConfirm, bool isForceClose = false);

    string Name { get; }
    bool IsDisplayed { get; }
  }
}
