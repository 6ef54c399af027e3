using Assets.Scripts.Lobby.Popups;
using Assets.Scripts.Lobby.Popups.Requests;
using Assets.Scripts.Types;

/// <summary>
/// The data class used for connection lost popups
/// </summary>
public class ConnectionLostPopupRequest : BasePopupRequest
{
    public ForcedDisconnectionType DisconnectionType;

    /// <summary>
    /// Title and text are always empty; the disconnection type is the only payload.
    /// </summary>
    public ConnectionLostPopupRequest(PopupButtonType buttonType, ForcedDisconnectionType disconnectionType) : base(string.Empty, string.Empty, buttonType)
    {
        DisconnectionType = disconnectionType;
    }
}
