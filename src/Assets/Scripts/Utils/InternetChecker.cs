using UnityEngine;

namespace Assets.Scripts.Utils
{
    public static class InternetChecker
    {
        // The kind of connection the device is on, as analytics reports it.
        public static string GetConnectionType()
        {
            return Application.internetReachability.ToString();
        }
    }
}
