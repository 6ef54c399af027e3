namespace MideRel.Utils
{
    // The platform a build is deployed to.
    public enum TargetPlatformType
    {
        Editor,
        Android,
        iOS,
        Standalone
    }
}
