/*
 * Squad message actions numbered 1 to 4, so a value of 0 names none of them.
 */
using Beebyte.Obfuscator;

namespace Assets.Scripts.Social.Data.Types
{
  [Skip]
  public enum RealtimeSquadDataType
  {
    Invite = 1,
    Accept = 2,
    Reject = 3,
    Cancel = 4,
  }
}
