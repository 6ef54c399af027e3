/*
 * Static readonly copies of Unity's basic Vector3 constants. WorldUIController, for example, uses
 * One to scale its arrow indicators.
 */
using UnityEngine;

namespace Assets.Scripts.Utils
{
    public static class Vector3Util
    {
        public static readonly Vector3 Zero = Vector3.zero;
        public static readonly Vector3 One = Vector3.one;
        public static readonly Vector3 Forward = Vector3.forward;
        public static readonly Vector3 Back = Vector3.back;
        public static readonly Vector3 Up = Vector3.up;
        public static readonly Vector3 Down = Vector3.down;
        public static readonly Vector3 Left = Vector3.left;
        public static readonly Vector3 Right = Vector3.right;
    }
}
