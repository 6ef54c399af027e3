using UnityEngine;

namespace Assets.Scripts.Utils
{
    public static class CameraExtensions
    {
        // Whether any part of the box lies in the camera's view: the box's corners, projected to the viewport,
        // cover some of the screen and at least one of them is in front of the camera.
        public static bool AreBoundsVisible(this Camera camera, Bounds bounds)
        {
            if (camera == null)
            {
                return false;
            }

            Vector3 min = bounds.min;
            Vector3 max = bounds.max;
            bool isAnyInFront = false;
            float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;

            for (int corner = 0; corner < 8; corner++)
            {
                var point = new Vector3((corner & 1) == 0 ? min.x : max.x, (corner & 2) == 0 ? min.y : max.y, (corner & 4) == 0 ? min.z : max.z);
                Vector3 viewportPoint = camera.WorldToViewportPoint(point);
                if (viewportPoint.z <= 0f)
                {
                    continue;
                }

                isAnyInFront = true;
                minX = Mathf.Min(minX, viewportPoint.x);
                maxX = Mathf.Max(maxX, viewportPoint.x);
                minY = Mathf.Min(minY, viewportPoint.y);
                maxY = Mathf.Max(maxY, viewportPoint.y);
            }

            return isAnyInFront && maxX >= 0f && minX <= 1f && maxY >= 0f && minY <= 1f;
        }
    }
}
