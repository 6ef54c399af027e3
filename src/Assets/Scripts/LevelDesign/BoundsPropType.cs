namespace Assets.Scripts.LevelDesign
{
    /// <summary>
    /// The kind of a bounds prop prefab (BoundsPropModel, CellData). No caller names a kind: the values come from
    /// the prop prefabs and the level data.
    /// </summary>
    public enum BoundsPropType
    {
    }
}
