/*
 * Sets the shared popup title and text to match the reason the connection was dropped. It starts
 * from the return-to-lobby text and overrides it for the version and reconnect cases.
 */
using System;
using Assets.Scripts.Lobby.Popups;
using Assets.Scripts.Types;

public class ConnectionLostPopup : BasePopup<ConnectionLostPopupRequest>
{
  private const string OkToLobbyDescription = "CLICK \"OK\" TO RETURN TO LOBBY"; 
  private const string ConnectionLostTitle = "CONNECTION LOST";
  private const string ProblemConnectingTitle = "PROBLEM CONNECTING";
  private const string DisconnectedActivityTitle = "DISCONNECTED DUE TO INACTIVITY";

  private const string OldGameVersionTitle = "OLD GAME VERSION";
  private const string OldGameDescription = "CLICK \"OK\" TO GO TO THE APP STORE";

  private const string ReconnectDescription = "ATTEMPTING TO RECONNECT, CLICK \"OK\" TO RETURN TO LOBBY NOW";

  public override string Name { get { return "ConnectionLostPopup"; } }

  protected override void ShowInternal(ConnectionLostPopupRequest request)
  {
    // Default description, kept by every case that sets only the title.
    Text.text = OkToLobbyDescription;
    switch (request.DisconnectionType)
    {
      case ForcedDisconnectionType.General:
      case ForcedDisconnectionType.ConnectedFromAnotherDevice:
      case ForcedDisconnectionType.NoInputReceived:
      case ForcedDisconnectionType.BadInputReceived:
        Title.text = ConnectionLostTitle;
        break;
      case ForcedDisconnectionType.WrongCredentials:
      case ForcedDisconnectionType.Timeout:
        Title.text = ProblemConnectingTitle;
        break;
      case ForcedDisconnectionType.Idle:
        Title.text = DisconnectedActivityTitle;
        break;
      case ForcedDisconnectionType.WrongVersion:
        Title.text = OldGameVersionTitle;
        Text.text = OldGameDescription;
        break;
      case ForcedDisconnectionType.ShouldReconnect:
        Title.text = ConnectionLostTitle;
        Text.text = ReconnectDescription;
        break;
      // NormalDisconnection keeps the default description and leaves the title untouched. The
      // title text is shared through PopupManager, so it keeps its previous value.
      case ForcedDisconnectionType.NormalDisconnection:
        //Do nothing
        break;
      default:
        // Any disconnection type without a case here throws, so a new enum value needs its own
        // case.
        throw new ArgumentOutOfRangeException();
    }
  }

  protected override void HideInternal()
  {
    
  }
}
