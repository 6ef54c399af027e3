namespace Assets.Scripts.LevelDesign
{
    /// <summary>
    /// The kind of a rift prefab (RiftModel, CellData), by which a theme's rifts are found (ThemeResourceManager).
    /// No caller names a kind: the values come from the rift prefabs and the level data.
    /// </summary>
    public enum RiftType
    {
    }
}
