/*
 * Client-started handshake in which the client asks the server to end its player session. The
 * server passes the session from the player's server controller to
 * GameLiftManager.EndPlayerSession and echoes the boolean result. The client resolves or rejects
 * its promise with that status.
 */
using Assets.Scripts.Messages;
using Assets.Scripts.Units.Network;
using UnityEngine;
using UnityEngine.Networking;
using Assets.Scripts.Player.Controller;

namespace Assets.Scripts.Networking
{
    public class JoinSquadHandshakeProcess : BaseNetworkedHandshake
    {
        protected override GameNetworkMessageType MessageType => GameNetworkMessageType.LeaveForSquad;
        protected override HandshakeType Type => HandshakeType.ClientToServer;

        protected override GenericHandshakeMessage WriteStartHandshakeMessage()
        {
            // The status in the request is not read by the server.
            return new GenericHandshakeMessage(this, true);
        }

        protected override void ProcessHandshakeClient(PlayerProxy playerProxy, GenericHandshakeMessage message)
        {
            if (message == null)
            {
                FinalizeHandshake(false);
                return;
            }
            Debug.LogFormat("Join squad handshake complete, result: {0}", message.Status);
            FinalizeHandshake(message.Status);
        }

        protected override void ProcessHandshakeServer(PlayerProxy playerProxy, GenericHandshakeMessage message)
        {
            // Without a PlayerProxy the server returns without sending any reply.
            if (playerProxy == null)
            {
                Debug.LogError("Received null player proxy!");
                return;
            }
            Debug.LogFormat("Received request from player to leave for squad. Processing..");
            var didSucceed = GameLiftManager.EndPlayerSession(playerProxy.ServerController.GameLiftPlayerSession);
            SendMessage(new GenericHandshakeMessage(this, didSucceed));
        }
    }
}
