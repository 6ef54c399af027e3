/*
 * How an ability is synced over the network, from RegularSync to NoSync.
 */
using Beebyte.Obfuscator;

namespace Assets.Scripts.Types
{
  [Skip]
  public enum AbilitySyncType
  {
    RegularSync,
    ImportantSync,
    StartEndSync,
    NoSync,
  }
}
