/*
 * Interface over a networked component: its game object, its connections, and whether it runs as
 * server or client.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Player.Controller
{
  public interface INetworkBehaviour
  {
    GameObject gameObject { get; }

    NetworkConnection connectionToClient { get; }

    NetworkConnection connectionToServer { get; }

    bool isServer { get; }

    bool isClient { get; }
  }
}
