/*
 * Pairs player input with player state as a command tagged with the PlayerInput message type.
 */
namespace Assets.Scripts.Networking.V2.Player
{
    public class PlayerInputCommand : CobraCommand<PlayerInputCommandInput, PlayerInputCommandState>
    {
        public override GameNetworkMessageType Id
        {
            get { return GameNetworkMessageType.PlayerInput; }
        }        
    }
}
