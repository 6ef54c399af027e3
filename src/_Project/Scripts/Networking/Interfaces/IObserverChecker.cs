/*
 * Server-side checks of which network connections may observe this object, one at a time or as a
 * list.
 */
using System.Collections.Generic;
using UnityEngine.Networking;

namespace Assets.Scripts.Networking.Interfaces
{
  public interface IObserverChecker
  {
    [Server]
    bool CanObserverSeeMe(NetworkConnection connection);

    [Server]
    List<NetworkConnection> GetAllObserversWhoCanSeeMe();
  }
}
