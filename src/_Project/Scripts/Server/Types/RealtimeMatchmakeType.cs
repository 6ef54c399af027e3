/*
 * The single member is Squad at 1, so a default of 0 names no member.
 */
using Beebyte.Obfuscator;

namespace Assets.Scripts.Social.Data.Types
{
  [Skip]
  public enum RealtimeMatchmakeType
  {
    Squad = 1,
  }
}
