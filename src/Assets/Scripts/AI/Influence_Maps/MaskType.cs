namespace Assets.Scripts.AI.Influence_Maps
{
    /// <summary>
    /// The kind of influence mask a bot's directives ask the InfluenceMaskManager for (InfluenceMapDirectives.UpdateMasks).
    /// </summary>
    public enum MaskType
    {
        Range,
        RangeReversed,
        AerialRange,
        AerialRangeReversed,
        LineOfFire,
        Noise,
        ArmyUnitsPosition,
        HealthBuildingsPosition,
        BuildingsWithDestructionValueRange,
        DefensePointPosition,
        CapturePointPosition,
        Unwalkable,
        ArmyGroundUnitsRange,
        MonsterPositions,
        MonsterPositionsOffsetByHp,
        HumveePositions,
        RangeOffsetByHpAndX,
        AerialRangeOffsetByHpAndX,
        DistanceOnXAxis
    }
}
