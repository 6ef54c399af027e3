namespace Assets.Scripts.LevelDesign
{
    /// <summary>
    /// How a level cell is spawned (SegmentManager): as a single element, or as a zone filled with elements.
    /// </summary>
    public enum CellLayout
    {
        Single,
        Zone
    }
}
