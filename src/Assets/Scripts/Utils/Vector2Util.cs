/*
 * Static readonly copies of Unity's basic Vector2 constants, read as fields instead of through the
 * Vector2 properties.
 */
using UnityEngine;

namespace Assets.Scripts.Utils
{
    public static class Vector2Util
    {
        public static readonly Vector2 Zero = Vector2.zero;
        public static readonly Vector2 One = Vector2.one;
        public static readonly Vector2 Up = Vector2.up;
        public static readonly Vector2 Down = Vector2.down;
        public static readonly Vector2 Left = Vector2.left;
        public static readonly Vector2 Right = Vector2.right;
    }
}
