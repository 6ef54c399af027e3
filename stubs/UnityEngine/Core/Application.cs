// Stand-in for Unity's UnityEngine.Application, RuntimePlatform, SystemLanguage, Screen, Resolution,
// SleepTimeout, SystemInfo and DeviceType (the engine is not rebuilt): a Linux player on this machine, with the
// platform settable through EngineLoop.Platform; log messages are raised to logMessageReceived(+Threaded).
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
        Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean,
        Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian,
        Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
    }

    public class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        [ThreadStatic] static bool s_inLog;

        public static RuntimePlatform platform => EngineLoop.Platform;
        public static bool isPlaying => true;
        public static string unityVersion => "2017.4.40f1";
        public static int targetFrameRate { get; set; } = -1;
        public static string dataPath => Path.Combine(AppContext.BaseDirectory, "Data");
        public static string persistentDataPath
        {
            get { var p = Path.Combine(Path.GetTempPath(), "cobra-player"); Directory.CreateDirectory(p); return p; }
        }
        public static SystemLanguage systemLanguage
        {
            get
            {
                var c = CultureInfo.CurrentUICulture;
                if (c.Name == "zh-TW" || c.Name == "zh-HK" || c.Name.StartsWith("zh-Hant")) return SystemLanguage.ChineseTraditional;
                if (c.TwoLetterISOLanguageName == "zh") return SystemLanguage.ChineseSimplified;
                while (!c.Parent.Equals(CultureInfo.InvariantCulture) && !c.IsNeutralCulture) c = c.Parent;
                return Enum.TryParse(c.EnglishName.Split(' ')[0], out SystemLanguage l) ? l : SystemLanguage.Unknown;
            }
        }

        public static NetworkReachability internetReachability =>
            System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable() ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
        public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);
        public static void Quit() => EngineLoop.Quit();

        internal static void Raise(string condition, string stackTrace, LogType type, string console)
        {
            if (EngineLoop.LogToConsole) (type == LogType.Log ? Console.Out : Console.Error).WriteLine(console);
            if (s_inLog) return;
            s_inLog = true;
            try
            {
                Fire(logMessageReceivedThreaded, condition, stackTrace, type);
                Fire(logMessageReceived, condition, stackTrace, type);
            }
            finally { s_inLog = false; }
        }
        static void Fire(LogCallback callback, string condition, string stackTrace, LogType type)
        {
            if (callback == null) return;
            foreach (LogCallback h in callback.GetInvocationList())
                try { h(condition, stackTrace, type); }
                catch (Exception e) { Console.Error.WriteLine("Exception in a log handler: " + e); }
        }
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public class Screen
    {
        public static int width => 1280;
        public static int height => 720;
        public static float dpi => 96f;
        public static Resolution currentResolution => new Resolution { width = width, height = height };
        public static int sleepTimeout { get; set; } = -2;
    }

    public enum DeviceType { Unknown = 0, Handheld = 1, Console = 2, Desktop = 3 }

    public class SystemInfo
    {
        static string s_id, s_device;

        // Names another phone of this machine (a second player's process): its own device id. Not in Unity.
        public static void SetDevice(string name)
        {
            s_device = name;
            s_id = null;
        }

        public static string deviceUniqueIdentifier
        {
            get
            {
                if (s_id != null) return s_id;
                string seed = Environment.MachineName + s_device;
                try { if (File.Exists("/etc/machine-id")) seed += File.ReadAllText("/etc/machine-id").Trim(); } catch (IOException) { }
                using (var sha = SHA1.Create())
                    return s_id = BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(seed))).Replace("-", "").ToLowerInvariant();
            }
        }
        public static string deviceModel => "PC";
        public static string deviceName => Environment.MachineName;
        public static DeviceType deviceType => DeviceType.Desktop;
        public static string operatingSystem => RuntimeInformation.OSDescription;
        public static string processorType => RuntimeInformation.ProcessArchitecture.ToString();
        public static int processorCount => Environment.ProcessorCount;
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        public static int graphicsMemorySize => 0;
        public static string graphicsDeviceName => "Null Device";
        public static string graphicsDeviceVendor => "";
        public static int maxTextureSize => 0;
    }
}
