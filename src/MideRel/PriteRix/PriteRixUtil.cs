using UnityEngine;

namespace MideRel.PriteRix
{
    public static class PriteRixUtil
    {
        private const string ADVERTISING_ID_CLIENT_CLASS = "com.google.android.gms.ads.identifier.AdvertisingIdClient";
        private const string UNITY_PLAYER_CLASS = "com.unity3d.player.UnityPlayer";

        // The device's advertising identifier (Android: the Google advertising id); empty where the device has none
        // or does not give it.
        public static string GetAdvertisingIdentifier()
        {
            if (Application.platform != RuntimePlatform.Android)
            {
                return string.Empty;
            }

            try
            {
                using (var unityPlayer = new AndroidJavaClass(UNITY_PLAYER_CLASS))
                using (var activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
                using (var advertisingIdClient = new AndroidJavaClass(ADVERTISING_ID_CLIENT_CLASS))
                using (var advertisingIdInfo = advertisingIdClient.CallStatic<AndroidJavaObject>("getAdvertisingIdInfo", activity))
                {
                    return advertisingIdInfo.Call<string>("getId") ?? string.Empty;
                }
            }
            catch (System.Exception exception)
            {
                Debug.LogWarning("Unable to get the advertising identifier: " + exception.Message);
                return string.Empty;
            }
        }
    }
}
