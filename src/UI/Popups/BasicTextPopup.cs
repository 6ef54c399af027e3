/*
 * A popup with no content of its own; its Name comes from each request when shown.
 */
using Assets.Scripts.Lobby.Popups;
using Assets.Scripts.Lobby.Popups.Requests;

public class BasicTextPopup : BasePopup<BasicTextPopupRequest>
{
  private string _name;

  public override string Name { get { return _name; } }

  protected override void ShowInternal(BasicTextPopupRequest request)
  {
    _name = request.Name;
  }

  protected override void HideInternal( )
  {
  }
}
