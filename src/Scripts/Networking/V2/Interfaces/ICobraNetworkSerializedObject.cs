/*
 * Objects that write themselves to a network writer and read back; Read must consume fields in
 * Write's order.
 */
using UnityEngine.Networking;

namespace Assets.Scripts.Networking.V2.Interfaces
{
  public interface ICobraNetworkSerializedObject
  {
    void Write(NetworkWriter writer);
    void Read(NetworkReader reader);
  }
}
