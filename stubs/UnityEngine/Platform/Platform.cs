// Stand-in for Unity's platform bridges: AndroidJavaObject/AndroidJavaClass (there is no Android VM here: objects
// are inert; each keeps the calls made on it (TestCalls); a call or static field of an object type answers another
// inert object (a class's static field the same one each time), other answers are default values), UnityEngine.SocialPlatforms with Social (the default platform's local
// user is never signed in; reports and sign-in answer false), UnityEngine.Assertions.Assert (real checks that
// throw AssertionException), UnityEngine.Profiling.Profiler (no-op) and the UnityEngine.Analytics namespace.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        private static readonly Dictionary<string, AndroidJavaObject> Statics = new Dictionary<string, AndroidJavaObject>();
        private readonly string _className;

        public AndroidJavaObject(string className, params object[] args)
        {
            _className = className;
            TestArgs = args;
        }

        // The arguments the object was made with (its constructor's, or those of the call that answered it).
        public object[] TestArgs { get; }

        // The calls made on the object, in order: the method's name and its arguments.
        public List<KeyValuePair<string, object[]>> TestCalls { get; } = new List<KeyValuePair<string, object[]>>();

        public void Call(string methodName, params object[] args) => Answer<object>(methodName, args);
        public T Call<T>(string methodName, params object[] args) => Answer<T>(methodName, args);
        public T CallStatic<T>(string methodName, params object[] args) => Answer<T>(methodName, args);

        public T GetStatic<T>(string fieldName)
        {
            if (typeof(T) != typeof(AndroidJavaObject)) return default;
            lock (Statics)
            {
                var key = _className + "." + fieldName;
                if (!Statics.TryGetValue(key, out var value)) Statics[key] = value = new AndroidJavaObject(key);
                return (T)(object)value;
            }
        }

        public void Dispose() { }

        private T Answer<T>(string methodName, object[] args)
        {
            lock (TestCalls) TestCalls.Add(new KeyValuePair<string, object[]>(methodName, args));
            return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(methodName, args) : default;
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }

    public static class Social
    {
        public static SocialPlatforms.ISocialPlatform Active { get; set; } = new SocialPlatforms.Local();
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile
    {
        string userName { get; }
        string id { get; }
    }

    public interface ILocalUser : IUserProfile
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
        void ReportScore(long score, string board, Action<bool> callback);
        void ShowAchievementsUI();
        void ShowLeaderboardUI();
    }

    // The platform in use when no game service has taken over Social.Active: nobody can sign in here.
    public class Local : ISocialPlatform
    {
        sealed class User : ILocalUser
        {
            public string userName => "";
            public string id => "";
            public bool authenticated => false;
            public void Authenticate(Action<bool> callback) => callback?.Invoke(false);
        }

        public ILocalUser localUser { get; } = new User();
        public void ReportProgress(string achievementID, double progress, Action<bool> callback) => callback?.Invoke(false);
        public void ReportScore(long score, string board, Action<bool> callback) => callback?.Invoke(false);
        public void ShowAchievementsUI() { }
        public void ShowLeaderboardUI() { }
    }
}

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception
    {
        public AssertionException(string message, string userMessage) : base(userMessage == null ? message : message + "\n" + userMessage) { }
    }

    public static class Assert
    {
        public static void IsTrue(bool condition, string message = null) { if (!condition) throw new AssertionException("Value was False", message); }
        public static void IsNotNull(object value, string message = null) { if (value == null || (value is Object o && !o)) throw new AssertionException("Value was Null", message); }
    }
}

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static void BeginSample(string name) { }
        public static void EndSample() { }
    }
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok = 0 }
}
