/*
 * How a friend's presence in the session changed: joined, left, or timed out.
 */
using Beebyte.Obfuscator;

namespace Assets.Scripts.Types
{
  [Skip]
  public enum InSessionFriendStatusType
  {
    Joined,
    Left,
    TimedOut
  }
}
