/*
 * Wraps an IAppsFlyerProvider, caching the device's AppsFlyer id and the latest conversion data,
 * and keeping a list of callbacks that wait for that data. Initialize must run first. It replaces
 * any AppsFlyerTrackerCallbacks objects in the scene with one persistent object, subscribes to the
 * provider's ResponseReceived event and registers the new object with the provider.
 * SendConversionDataRequest clears the cache and asks the provider for data. When the provider
 * raises ResponseReceived, OnConversionDataReceived caches the result, runs every queued callback
 * and empties the queue. Event tracking calls are forwarded unchanged to the provider.
 */
using MideRel.Appsflyer.ConversionDataProvider;
using MideRel.Logs;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MideRel.Appsflyer
{
    // Suggested interface method order:
    //	1) Event handlers
    //	2) Public methods
    //  3) Private methods
    public class AppsflyerManager : IAppsflyerManager
    {
        /// <summary>
        /// Prefix given to the UnityLogger built by the one-argument constructor.
        /// </summary>
        public const string DEFAULT_LOGGER_PREFIX = "AppsflyerManager";

        /// <summary>
        /// Same text that AndroidAppsflyerProvider passes as the first argument to
        /// AppsFlyer.loadConversionData.
        /// </summary>
        private const string APPSFLYER_TRACKER_CALLBACKS_COMPONENT_NAME = "AppsFlyerTrackerCallbacks";

        private readonly IJellyLogger _logger;
        private AppsFlyerTrackerCallbacks _appsflyerTrackerCallbacks;
        private readonly IAppsFlyerProvider _appsflyerProvider;

        /// <summary>
        /// Null means the id has not been fetched yet; it is filled on the first AppsflyerId read.
        /// </summary>
        private string _cachedAppsflyerId;
        /// <summary>
        /// Null until a response arrives, and set back to null by each SendConversionDataRequest;
        /// DidReceiveConversionData tests this field.
        /// </summary>
        private AppsflyerConversionData _cachedConversionData;
        private bool _isInitialized;

        #region C'tor

        public AppsflyerManager(IAppsFlyerProvider appsflyerProvider) :
            this(appsflyerProvider, new UnityLogger(DEFAULT_LOGGER_PREFIX))
        {
        }

        /// <summary>
        /// Callbacks waiting for the next response; Initialize clears the list, and so does each
        /// response after the callbacks have run.
        /// </summary>
        private List<Action<AppsflyerConversionData>> _conversionDataCallbacks = new List<Action<AppsflyerConversionData>>();

        public AppsflyerManager(IAppsFlyerProvider appsflyerProvider, IJellyLogger logger)
        {
            _appsflyerProvider = appsflyerProvider;
            _logger = logger;
        }

        #endregion C'tor

        #region Public Methods

        public bool IsInitialized
        {
            get
            {
                // Needs both a provider and a completed Initialize call.
                return _appsflyerProvider != null && _isInitialized;
            }
        }

        public string AppsflyerId
        {
            get
            {
                // Because null marks "not fetched", a provider that returns null
                // (DisabledAppsflyerProvider does) is asked again on every read.
                // MockAppsflyerProvider builds a new GUID on each call, so this cache keeps one
                // fake id for the manager's lifetime.
                if (_cachedAppsflyerId == null)
                {
                    _cachedAppsflyerId = _appsflyerProvider.GetAppsFlyerId();
                }

                return _cachedAppsflyerId;
            }
        }

        public void Initialize()
        {
            if (_appsflyerProvider == null)
            {
                throw new Exception("Cannot initialize with a null provider");
            }

            // Callbacks queued before a repeated Initialize are dropped without being run.
            _conversionDataCallbacks.Clear();
            // The callbacks object has to exist before Register below can attach the provider's
            // handlers to it.
            _appsflyerTrackerCallbacks = CreateAppsFlyerTrackerCallbacks();
            _appsflyerProvider.ResponseReceived += OnConversionDataReceived;
            _appsflyerProvider.Register(_appsflyerTrackerCallbacks);
            // Set last, so if any step above throws, VerifyIsInitialized keeps rejecting later
            // calls.
            _isInitialized = true;
        }

        public void SendConversionDataRequest()
        {
            VerifyIsInitialized();

            _logger.Log("Requesting conversion data from appsflyer", LogLevelType.Log);

            // Clearing first means ProcessConversionData calls made between the request and its
            // response are queued and wait for the new data instead of getting the older result.
            ClearCachedConversionData();
            _appsflyerProvider.RequestConversionData();
        }

        public void ProcessConversionData(Action<AppsflyerConversionData> callback)
        {
            VerifyIsInitialized();

            // Example: after one response, a second ProcessConversionData call runs at once with
            // the cached object. Between SendConversionDataRequest and the response, the call is
            // queued instead.
            if (DidReceiveConversionData)
            {
                callback.Invoke(_cachedConversionData);
            }
            else
            {
                _conversionDataCallbacks.Add(callback);
            }
        }

        public void TrackRichEvent(string eventName, Dictionary<string, string> eventData = null)
        {
            VerifyIsInitialized();

            // A null map is replaced with an empty one, so the provider always receives a
            // dictionary.
            if (eventData == null)
            {
                eventData = new Dictionary<string, string>();
            }

            _appsflyerProvider.TrackRichEvent(eventName, eventData);
        }

        /// <summary>
        /// Tracks the event.
        /// </summary>
        /// <param name="eventName">Event name.</param>
        /// <param name="eventValue">Event value, should be string.</param>
        public void TrackEvent(string eventName, string eventValue)
        {
            // Unlike the other public methods it skips VerifyIsInitialized, so it works before
            // Initialize as long as a provider was passed in.
            _appsflyerProvider.TrackEvent(eventName, eventValue);
        }

        #endregion Public Methods

        #region Private Methods

        private bool DidReceiveConversionData
        {
            get
            {
                return _cachedConversionData != null;
            }
        }

        private void ClearCachedConversionData()
        {
            _cachedConversionData = null;
        }

        private void OnConversionDataReceived(AppsflyerConversionData conversionData)
        {
            _logger.Log("Got conversion data response from appsflyer: {0}", LogLevelType.Log, conversionData);
            // The cache is set before the loop runs, so a callback that calls
            // ProcessConversionData again is invoked at once and the list is not changed during
            // iteration.
            _cachedConversionData = conversionData;

            foreach (Action<AppsflyerConversionData> callback in _conversionDataCallbacks)
            {
                callback.SafeInvoke(conversionData);
            }

            // Each queued callback runs for one response only.
            _conversionDataCallbacks.Clear();
        }

        private void CleanUpPreviousAppsFlyerTrackerCallbacks()
        {
            // Finds every such component in the scene, including one created by an earlier
            // Initialize call, and destroys its whole GameObject.
            var allAppsFlyerCallbacks = UnityEngine.Object.FindObjectsOfType<AppsFlyerTrackerCallbacks>();

            foreach (var appsflyerCallback in allAppsFlyerCallbacks)
            {
                UnityEngine.Object.Destroy(appsflyerCallback.gameObject);
            }

            _appsflyerTrackerCallbacks = null;
        }

        private AppsFlyerTrackerCallbacks CreateAppsFlyerTrackerCallbacks()
        {
            //Check if there is a previous instance of the AppsFlyer callbacks, and delete them.
            //They can cause weird behaviour.
            CleanUpPreviousAppsFlyerTrackerCallbacks();

            GameObject hostGameObject = new GameObject(APPSFLYER_TRACKER_CALLBACKS_COMPONENT_NAME);
            AppsFlyerTrackerCallbacks callbackReceiver = hostGameObject.AddComponent<AppsFlyerTrackerCallbacks>();
            // Keeps the callback receiver alive across scene loads.
            UnityEngine.Object.DontDestroyOnLoad(hostGameObject);

            return callbackReceiver;
        }

        private void VerifyIsInitialized()
        {
            if (_isInitialized == false)
            {
                throw new Exception("Not initialized");
            }
        }

        #endregion Private Methods
    }
}
