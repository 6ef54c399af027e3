/*
 * Returns the sorting order of the nearest enclosing Canvas, or logs an error and returns 0 when
 * there is no start transform or no Canvas.
 */
using UnityEngine;

namespace Assets.Scripts.Utils
{
    public static class RectTransformExtensions
    {
        public static int GetParentCanvasSortingOrder(this RectTransform rectTransform, bool ignoreSelf = true)
        {
            // With ignoreSelf set, the search starts at the parent, so a Canvas on this object
            // itself is skipped.
            Transform startTransform = ignoreSelf ? rectTransform.parent : rectTransform;
            if (startTransform == null)
            {
                Debug.LogErrorFormat("Parent is null for {0}", rectTransform.name);
                return 0;
            }

            Canvas canvas = startTransform.GetComponentInParent<Canvas>();
            if (canvas == null)
            {
                Debug.LogErrorFormat("Tried to get Canvas for {0} but it doesn't exist", rectTransform.name);
                return 0;
            }

            return canvas.sortingOrder;
        }
    }
}
