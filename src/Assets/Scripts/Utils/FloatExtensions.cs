using UnityEngine;

namespace Assets.Scripts.Utils
{
    public static class FloatExtensions
    {
        public static bool IsInifintyOrNaN(this float value)
        {
            return float.IsInfinity(value) || float.IsNaN(value);
        }

        // Zero within float precision (Mathf.Approximately).
        public static bool ApproxZero(this float value)
        {
            return Mathf.Approximately(value, 0f);
        }
    }
}
