using UnityEngine;

namespace MideRel
{
    // Identifies this device.
    public static class ZalvaTor
    {
        public static string GetUniqueIdentifier()
        {
            return SystemInfo.deviceUniqueIdentifier;
        }
    }
}
