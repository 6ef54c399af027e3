/*
 * Which side may spawn an object: server only, both, or client only.
 */
namespace Assets.Scripts.Types
{
  public enum SpawnAuthorityType
  {
    ServerOnly,
    ServerAndClient,
    ClientOnly
  }
}
