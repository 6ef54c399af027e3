/*
 * Something a spectator can watch: its spectating type, network view area and transform.
 */
using Assets.Scripts.Networking;
using UnityEngine;

namespace Assets.Scripts.Spectating
{
  public interface ISpectateable
  {
    SpectatingType SpectatingType { get; }
    PlayerNetworkViewArea NetworkViewArea { get; }
    Transform Transform { get; }
  }
}
