using MideRel.Configuration.Interfaces;

namespace MideRel.Analytics.Configuration
{
    // Settings handed to the game's analytics manager when it is created (CobraAnalyticsManagerInitialiser).
    public class AnalyticsManagerConfiguration : IConfigurable
    {
        public string Token { get; set; }
        public string EventsUrl { get; set; }
        public string PeopleUrl { get; set; }
    }
}
