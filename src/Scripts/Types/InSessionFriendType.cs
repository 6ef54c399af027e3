/*
 * Whether a player in the session is a friend or a squad mate.
 */
using Beebyte.Obfuscator;

namespace Assets.Scripts.Types
{
  [Skip]
  public enum InSessionFriendType
  {
    Friend,
    SquadMate
  }
}
