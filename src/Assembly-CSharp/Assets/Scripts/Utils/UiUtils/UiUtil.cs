/*
 * Tests whether screen or world points fall strictly inside the game camera's viewport. The camera
 * is fetched from CameraManager on first use and then cached.
 */
using Assets.Scripts.Managers;
using UnityEngine;

public class UiUtil {
    private static Camera _camera;

    public static bool IsScreenPointOnScreen(Vector3 position) {
        if (_camera == null) {
            _camera = CameraManager.instance.GameCamera;
        }

        return IsOnScreen(_camera.ScreenToViewportPoint(position));
    }

    public static bool IsWorldPointOnScreen(Vector3 position) {
        if (_camera == null) {
            _camera = CameraManager.instance.GameCamera;
        }

        return IsOnScreen(_camera.WorldToViewportPoint(position));
    }

    private static bool IsOnScreen(Vector3 position) {
        // The bounds are exclusive, so a point exactly on an edge (x of 0 or 1) counts as off
        // screen.
        return position.x > 0f && position.x < 1f && position.y > 0f && position.y < 1f;
    }
}
