/*
 * Holds the AppsFlyer settings and picks the provider from them. Disabled takes precedence over
 * Mock. When neither is set, the method builds an AndroidAppsflyerProvider from Debug,
 * AndroidAppId and AppsflyerDeveloperKey.
 */
using MideRel.Appsflyer.ConversionDataProvider;
using MideRel.Configuration.Interfaces;

namespace MideRel.Appsflyer.Configuration
{
    // Suggested interface method order:
    //	1) Event handlers
    //	2) Public methods
    //  3) Private methods
    public class AppsflyerConfiguration : IConfigurable
    {
        #region C'tor

        #endregion C'tor

        #region Public Methods

        public bool Disabled { get; set; }
        public string AppsflyerDeveloperKey { get; set; }
        public bool Debug { get; set; }
        public bool Mock { get; set; }
        public string AndroidAppId { get; set; }
        public string iOSAppId { get; set; }

        public IAppsFlyerProvider GetAppsFlyerProvider()
        {
            if (Disabled)
            {
                return new DisabledAppsflyerProvider();
            }

            if (Mock)
            {
                return new MockAppsflyerProvider();
            }

            return new AndroidAppsflyerProvider(Debug, AndroidAppId, AppsflyerDeveloperKey);
        }

        #endregion Public Methods

        #region Private Methods

        #endregion Private Methods
    }
}
