/*
 * A network behaviour nested under a PlayerProxy; it is bound with BindToProxy and given the usual
 * start callbacks.
 */
using UnityEngine.Networking;

namespace Assets.Scripts.Player.Controller
{
  interface INestedProxyObject : INetworkBehaviour
  {
    PlayerProxy OwningProxy { get; }
    bool isLocalPlayer { get; }
    bool hasAuthority { get; }

    void BindToProxy(PlayerProxy newOnwer);
    void OnStartServer();
    void OnStartLocalPlayer();
    void OnStartClient();
  }
}
