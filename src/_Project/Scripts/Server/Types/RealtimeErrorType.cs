/*
 * Realtime error codes starting at 1: SquadError is 1 and Timeout is 2.
 */
using Beebyte.Obfuscator;

namespace Assets.Scripts.Social.Data.Types
{
  [Skip]
  public enum RealtimeErrorType
  {
    SquadError = 1,
    Timeout = 2,
  }
}
