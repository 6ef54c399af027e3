using MideRel.Configuration.Interfaces;

namespace MideRel.Analytics.Configuration
{
    // Settings handed to the game's analytics manager when it is created (CobraAnalyticsManagerInitialiser); no member
    // of it is read yet.
    public class AnalyticsManagerConfiguration : IConfigurable
    {
    }
}
