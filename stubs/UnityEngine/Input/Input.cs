// Stand-in for Unity's UnityEngine.Input and KeyCode (there is no device here): nothing is pressed, touched or
// moved unless a test or the example sets it through the static Set* hooks below (not Unity API). A key or mouse
// button set down shows as GetKeyDown/GetMouseButtonDown (set up: GetMouseButtonUp) during the next frame the
// engine loop runs, and as held (GetMouseButton) until it is set up.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { None = 0, Escape = 27, Z = 122, Mouse0 = 323, Mouse1 = 324, Mouse2 = 325 }

    public static class Input
    {
        static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();
        static readonly Dictionary<KeyCode, int> s_downFrame = new Dictionary<KeyCode, int>(), s_upFrame = new Dictionary<KeyCode, int>();
        static readonly Dictionary<string, float> s_axes = new Dictionary<string, float>();

        public static Vector3 mousePosition { get; private set; }
        public static int touchCount { get; private set; }

        public static bool GetKeyDown(KeyCode key) => s_downFrame.TryGetValue(key, out int f) && f == Time.frameCount;
        public static bool GetMouseButton(int button) => s_held.Contains(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => s_upFrame.TryGetValue(KeyCode.Mouse0 + button, out int f) && f == Time.frameCount;
        public static float GetAxisRaw(string axisName) => s_axes.TryGetValue(axisName, out float v) ? v : 0f;

        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed == s_held.Contains(key)) return;
            if (pressed) { s_held.Add(key); s_downFrame[key] = Time.frameCount + 1; }
            else { s_held.Remove(key); s_upFrame[key] = Time.frameCount + 1; }
        }
        public static void SetMouseButton(int button, bool pressed) => SetKey(KeyCode.Mouse0 + button, pressed);
        public static void SetMousePosition(Vector3 position) => mousePosition = position;
        public static void SetAxis(string axisName, float value) => s_axes[axisName] = value;
        public static void SetTouchCount(int count) => touchCount = count;
        public static void ResetAll()
        {
            s_held.Clear(); s_downFrame.Clear(); s_upFrame.Clear(); s_axes.Clear();
            mousePosition = Vector3.zero; touchCount = 0;
        }
    }
}
