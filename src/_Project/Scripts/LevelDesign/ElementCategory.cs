/*
 * Level design element categories, from buildings to unit preview.
 */
namespace Assets.Scripts.LevelDesign
{
  public enum ElementCategory
  {
    Buildings,
    Terrains,
    General,
    Props,
    Rifts,
    Tutorial,
    UnitPreview
  }
}
