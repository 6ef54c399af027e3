/*
 * Provider backed by the AppsFlyer SDK. On each RequestConversionData it sets the developer key,
 * app id and debug flag, turns off IMEI and Android ID collection, and then asks the SDK to load
 * conversion data. The SDK answers through the named methods on the AppsFlyerTrackerCallbacks
 * object.
 */
using MideRel.Logs;

namespace MideRel.Appsflyer.ConversionDataProvider
{
    public class AndroidAppsflyerProvider : BaseAppsflyerProvider
    {
        #region C'tor

        /// <summary>
        /// appflyerAppName is later passed to AppsFlyer.setAppID.
        /// </summary>
        public AndroidAppsflyerProvider(bool isDebug, string appflyerAppName, string appsflyerDeveloperKey) :
            base(isDebug, appflyerAppName, appsflyerDeveloperKey)
        {
        }

        #endregion C'tor

        #region Public Methods

        public override void RequestConversionData()
        {
            AppsFlyer.setAppsFlyerKey(AppsflyerDeveloperKey);
            AppsFlyer.setCollectIMEI(false);
            AppsFlyer.setCollectAndroidID(false);
            AppsFlyer.setAppID(AppflyerAppName);
            AppsFlyer.setIsDebug(IsDebug);
            // Arguments are the receiving object's name, then the success method name and the
            // error method name.
            AppsFlyer.loadConversionData("AppsFlyerTrackerCallbacks", "didReceiveConversionData", "didReceiveConversionDataWithError");
        }

        #endregion Public Methods

        #region Private Methods

        #endregion Private Methods
    }
}
