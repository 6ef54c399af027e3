namespace Assets.Scripts.AI.Influence_Maps
{
    /// <summary>
    /// How a mask is applied to an influence map (AstarInfluenceMap.ApplyMasks): summed masks multiply the clean
    /// influence first, then penalty masks become path penalties and min-combine masks multiply in, and final
    /// multiplying masks come last.
    /// </summary>
    public enum MaskApplicationType
    {
        Sum,
        Penalty,
        MinCombine,
        MulFinal
    }
}
