/*
 * A friend's connectivity states, numbered 0 to 3 in order.
 */
using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Types
{
  [Skip]
  public enum FriendConnectivityStatusType
  {
    Offline,
    InSquad,
    InGame,
    Online
  }
}
