namespace Assets.Scripts.LevelDesign
{
    /// <summary>
    /// The kind of a building prefab (Building, BuildingModel, CellData), by which a theme's buildings are found
    /// (ThemeResourceManager). No caller names a kind: the values come from the building prefabs and the level data.
    /// </summary>
    public enum BuildingType
    {
    }
}
