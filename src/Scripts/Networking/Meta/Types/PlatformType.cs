/*
 * Client platforms: Android is 0 and iOS is 1.
 */
using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Types
{
  [Skip]
  public enum PlatformType
  {
    Android,
    iOS,
  }
}
