using UnityEngine;

namespace MideRel.Extensions
{
    public static class TransformExtensions
    {
        public static void SetPositionX(this Transform transform, float x)
        {
            Vector3 position = transform.position;
            position.x = x;
            transform.position = position;
        }

        public static void SetPositionY(this Transform transform, float y)
        {
            Vector3 position = transform.position;
            position.y = y;
            transform.position = position;
        }

        // The first T on this transform or on any of its ancestors, inactive ones included; null when there is none.
        public static T GetComponentInParents<T>(this Transform transform) where T : class
        {
            for (Transform current = transform; current != null; current = current.parent)
            {
                T component = current.GetComponent<T>();
                if (component != null && !(component is Object unityObject && unityObject == null))
                {
                    return component;
                }
            }

            return null;
        }
    }
}
