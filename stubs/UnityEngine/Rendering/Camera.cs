// Stand-in for Unity's UnityEngine.Camera, Light and Gizmos (nothing is drawn): a camera keeps its settings and
// maps points between world, viewport and screen with real perspective/orthographic math from its transform,
// field of view and the Screen size; Camera.main is the first enabled camera tagged MainCamera. Gizmos draw nothing.
using System;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera"));

        public float fieldOfView { get; set; } = 60f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float nearClipPlane { get; set; } = 0.3f;
        float Aspect => Screen.height > 0 ? (float)Screen.width / Screen.height : 1f;

        float TanHalf => (float)Math.Tan(fieldOfView * 0.5f * Math.PI / 180.0);

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var l = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float sy = orthographic ? orthographicSize : l.z * TanHalf;
            return new Vector3(0.5f + 0.5f * l.x / (sy * Aspect), 0.5f + 0.5f * l.y / sy, l.z);
        }
        Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float sy = orthographic ? orthographicSize : position.z * TanHalf;
            var l = new Vector3((position.x - 0.5f) * 2f * sy * Aspect, (position.y - 0.5f) * 2f * sy, position.z);
            return transform.position + transform.rotation * l;
        }
        public Vector3 ScreenToViewportPoint(Vector3 p) => new Vector3(p.x / Screen.width, p.y / Screen.height, p.z);
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = WorldToViewportPoint(position);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));

        public Ray ScreenPointToRay(Vector3 position)
        {
            var v = ScreenToViewportPoint(position);
            var near = ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane));
            return new Ray(near, orthographic ? transform.forward : near - transform.position);
        }
    }

    public class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }
}
