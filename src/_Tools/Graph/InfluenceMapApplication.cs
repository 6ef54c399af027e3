/*
 * Pairs a mask with the pass ApplyMasks uses for it and the Multiplier that scales its values.
 */
using Assets.Scripts.AI.Influence_Maps;

public class InfluenceMapApplication
{
    public readonly AstarInfluenceMask Mask;
    public readonly MaskApplicationType ApplicationType;
    public readonly float Multiplier;

    public InfluenceMapApplication(AstarInfluenceMask mask, MaskApplicationType applicationType, float multiplier)
    {
        Mask = mask;
        ApplicationType = applicationType;
        Multiplier = multiplier;
    }
}
