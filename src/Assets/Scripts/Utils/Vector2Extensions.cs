/*
 * Converts between the XZ ground plane and Vector2, with y mapped to z. It also caps vector
 * components at a maximum and encodes a direction as a signed whole-degree angle from forward.
 */
using UnityEngine;

namespace Assets.Scripts.Utils
{
    public static class Vector2Extensions
    {
        public static Vector3 AsVector3(this Vector2 vector2)
        {
            return new Vector3(vector2.x, 0f, vector2.y);
        }

        public static Vector2 ClampValues(this Vector2 vector2, float max)
        {
            // Caps only from above: (5, -7) with max 3 becomes (3, -7).
            return new Vector2(Mathf.Min(vector2.x, max), Mathf.Min(vector2.y, max));
        }

        public static Vector2 ToVector2(this Vector3 vector3)
        {
            return new Vector2(vector3.x, vector3.z);
        }

        public static short AsShortAngle(this Vector3 directionVector)
        {
            if (directionVector.sqrMagnitude == 0f)
            {
                // short.MaxValue marks "no direction", since real results stay within -180 to 180.
                return short.MaxValue;
            }

            // Vector3.Angle is unsigned (0 to 180), so the sign comes from x. For example, (-1, 0,
            // 1) gives 45 degrees, which becomes -45.
            short angle = (short)Mathf.RoundToInt(Vector3.Angle(Vector3.forward, directionVector));

            if (directionVector.x < 0f)
            {
                angle = (short)(-angle);
            }

            return angle;
        }

        public static short AsShortAngle(this Vector2 directionVector)
        {
            if (directionVector.sqrMagnitude == 0f)
            {
                return short.MaxValue;
            }

            // The same encoding as the Vector3 overload, measured from up: (1, 1) gives 45 and
            // (-1, 1) gives -45.
            short angle = (short)Mathf.RoundToInt(Vector2.Angle(Vector2.up, directionVector));

            if (directionVector.x < 0f)
            {
                angle = (short)(-angle);
            }

            return angle;
        }

        // Whether the vector points to the direction's side (less than 90 degrees away from it).
        public static bool IsFacingDirection(this Vector2 vector2, Vector2 direction)
        {
            return Vector2.Dot(vector2, direction) > 0f;
        }
    }
}
