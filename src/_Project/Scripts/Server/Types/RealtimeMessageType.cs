/*
 * Realtime message kinds with fixed values: Error 0, Squad 1, Matchmake 2.
 */
using Beebyte.Obfuscator;

namespace Assets.Scripts.Social.Data.Types
{
  [Skip]
  public enum RealtimeMessageType
  {
    Error = 0,
    Squad = 1,
    Matchmake = 2,
  }
}
