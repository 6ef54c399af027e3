namespace Types
{
    // How a spawn manager orders its unit spawn points (SegmentUnitSpawnManager.ReorganizeSpawns).
    public enum UnitSpawnLogicType
    {
        None,
        LeftToRight,
        Shuffle
    }
}
