// Plain stand-in for the Facebook SDK's FB entry point (the Facebook service is not reachable here). Init works and
// calls back; nobody is signed in: log-in answers cancelled, graph calls answer an error, dialogs (app requests,
// shares) answer cancelled and Canvas.Pay answers an error. Only a test's own call changes that, through the static
// hooks TestSetLoggedInUser (a person signed in on this device) and TestSetGraphAnswer (what the graph answers
// for a path). App events are kept in memory (TestLoggedAppEvents).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET, POST, DELETE }
    public enum OGActionType { SEND, ASKFOR, TURN }

    public static class FB
    {
        private static AccessToken _deviceUser;
        private static string[] _grants;
        private static readonly Dictionary<string, string> GraphAnswers = new Dictionary<string, string>();

        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn => IsInitialized && AccessToken.CurrentAccessToken != null;

        public static readonly List<TestAppEvent> TestLoggedAppEvents = new List<TestAppEvent>();

        public sealed class TestAppEvent
        {
            public string Name;
            public float? Value;
            public Dictionary<string, object> Parameters;
        }

        // permissions: what the person grants when asked (none given: whatever is asked); tokenString null: signed out.
        public static void TestSetLoggedInUser(string userId, string tokenString, params string[] permissions)
        {
            _grants = permissions == null || permissions.Length == 0 ? null : permissions;
            _deviceUser = tokenString == null ? null : new AccessToken(tokenString, userId, DateTime.UtcNow.AddDays(60), permissions);
            if (IsInitialized) AccessToken.CurrentAccessToken = _deviceUser;
        }

        public static void TestSetGraphAnswer(string path, string json)
        {
            if (json == null) GraphAnswers.Remove(NormalizePath(path));
            else GraphAnswers[NormalizePath(path)] = json;
        }

        public static void TestReset()
        {
            _deviceUser = null;
            GraphAnswers.Clear();
            TestLoggedAppEvents.Clear();
            AccessToken.CurrentAccessToken = null;
            IsInitialized = false;
        }

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            Init(null, null, true, true, true, false, true, authResponse, "en_US", onHideUnity, onInitComplete);
        }

        public static void Init(string appId, string clientToken = null, bool cookie = true, bool logging = true, bool status = true,
            bool xfbml = false, bool frictionlessRequests = true, string authResponse = null, string javascriptSDKLocale = "en_US",
            HideUnityDelegate onHideUnity = null, InitDelegate onInitComplete = null)
        {
            if (!IsInitialized && AccessToken.CurrentAccessToken == null) AccessToken.CurrentAccessToken = _deviceUser;
            IsInitialized = true;
            if (onInitComplete != null) UnityEngine.EngineLoop.Post(() => onInitComplete()); // the SDK calls back once it is up
        }

        public static void ActivateApp() => RecordEvent("fb_mobile_activate_app", null, null);

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null) => LogIn(permissions, callback);

        public static void LogInWithPublishPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null) => LogIn(permissions, callback);

        // The answer comes on a later frame, as the SDK's comes back from its log-in dialog.
        private static void LogIn(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback) =>
            UnityEngine.EngineLoop.Post(() => LogInNow(permissions, callback));

        private static void LogInNow(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            RequireInit();
            if (_deviceUser == null)
            {
                callback?.Invoke(new LoginResult(new ResultContainer("{\"cancelled\":true}")));
                return;
            }
            var asked = (permissions ?? Enumerable.Empty<string>()).ToList();
            var granted = _grants == null ? asked : asked.Intersect(_grants).ToList();
            var held = AccessToken.CurrentAccessToken?.Permissions ?? _deviceUser.Permissions;
            var token = new AccessToken(_deviceUser.TokenString, _deviceUser.UserId, _deviceUser.ExpirationTime, held.Union(granted));
            AccessToken.CurrentAccessToken = token;
            var result = (Dictionary<string, object>)MiniJSON.Json.Deserialize(token.ToJson());
            result["granted_permissions"] = string.Join(",", granted);
            result["declined_permissions"] = string.Join(",", asked.Except(granted));
            callback?.Invoke(new LoginResult(new ResultContainer(MiniJSON.Json.Serialize(result))));
        }

        public static void LogOut()
        {
            RequireInit();
            AccessToken.CurrentAccessToken = null;
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            RequireInit();
            string answer;
            if (!IsLoggedIn) answer = Error("An active access token must be used to query information about the current user.");
            else if (!GraphAnswers.TryGetValue(NormalizePath(query), out answer) && !GraphAnswers.TryGetValue(NormalizePath(query.Split('?')[0]), out answer))
                answer = Error("The Facebook graph service is not reachable (stand-in): no answer for " + query);
            callback?.Invoke(new GraphResult(new ResultContainer(answer)));
        }

        public static void AppRequest(string message, OGActionType actionType, string objectId, IEnumerable<string> to, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
        {
            Dialog(callback, r => new AppRequestResult(r));
        }

        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null,
            int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
        {
            Dialog(callback, r => new AppRequestResult(r));
        }

        public static void ShareLink(Uri contentURL = null, string contentTitle = "", string contentDescription = "", Uri photoURL = null, FacebookDelegate<IShareResult> callback = null)
        {
            Dialog(callback, r => new ShareResult(r));
        }

        public static void FeedShare(string toId = "", Uri link = null, string linkName = "", string linkCaption = "", string linkDescription = "",
            Uri picture = null, string mediaSource = "", FacebookDelegate<IShareResult> callback = null)
        {
            Dialog(callback, r => new ShareResult(r));
        }

        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
        {
            RequireInit();
            RecordEvent(logEvent, valueToSum, parameters);
        }

        public static void LogPurchase(float logPurchase, string currency = null, Dictionary<string, object> parameters = null)
        {
            RequireInit();
            var p = parameters == null ? new Dictionary<string, object>() : new Dictionary<string, object>(parameters);
            p["fb_currency"] = currency;
            RecordEvent("fb_mobile_purchase", logPurchase, p);
        }

        public static class Canvas
        {
            public static void Pay(string product, string action = "purchaseitem", int quantity = 1, int? quantityMin = null, int? quantityMax = null,
                string requestId = null, string pricepointId = null, string testCurrency = null, FacebookDelegate<IPayResult> callback = null)
            {
                RequireInit();
                callback?.Invoke(new PayResult(new ResultContainer(Error("Facebook payments are not reachable (stand-in): nothing was paid"))));
            }
        }

        private static void Dialog<T>(FacebookDelegate<T> callback, Func<ResultContainer, T> make) where T : IResult
        {
            RequireInit();
            var answer = IsLoggedIn ? "{\"cancelled\":true}" : Error("The user is not logged in to Facebook.");
            callback?.Invoke(make(new ResultContainer(answer)));
        }

        private static void RecordEvent(string name, float? value, Dictionary<string, object> parameters)
        {
            TestLoggedAppEvents.Add(new TestAppEvent { Name = name, Value = value, Parameters = parameters });
        }

        private static void RequireInit()
        {
            if (!IsInitialized) throw new InvalidOperationException("Facebook object is not yet loaded.  Did you call FB.Init()?");
        }

        private static string Error(string message) => MiniJSON.Json.Serialize(new Dictionary<string, object> { ["error"] = message });

        private static string NormalizePath(string path) => "/" + (path ?? string.Empty).Trim().TrimStart('/');
    }
}
