/*
 * Placement layers: terrain, buildings, or unrestricted.
 */
namespace Assets.Scripts.Types
{
  public enum LayerType
  {
    Terrain,
    Buildings,
    Unrestricted
  }
}
