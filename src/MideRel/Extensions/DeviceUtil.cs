using UnityEngine;

namespace MideRel.Extensions
{
    public static class DeviceUtil
    {
        // Horizontal inset that landscape UI keeps clear of the notch on an iPhone X-class screen.
        public const float IphoneXNotchWidth = 60f;

        private const float IphoneXAspectRatio = 2.16f;
        private const float AspectRatioTolerance = 0.02f;

        // True on an iOS device whose screen has the iPhone X aspect ratio (19.5:9).
        public static bool IsPhoneX
        {
            get
            {
                if (Application.platform != RuntimePlatform.IPhonePlayer)
                {
                    return false;
                }

                float longSide = Mathf.Max(Screen.width, Screen.height);
                float shortSide = Mathf.Min(Screen.width, Screen.height);
                return shortSide > 0 && Mathf.Abs(longSide / shortSide - IphoneXAspectRatio) <= AspectRatioTolerance;
            }
        }
    }
}
