// Stand-in for Unity's UnityEngine.SceneManagement (SceneManager, Scene, LoadSceneMode; the engine is not
// rebuilt): scenes are registered with EngineLoop.RegisterScene (build index, name, a callback that creates the
// scene's objects). Loads and unloads run at the end of a frame; async ones complete on a later frame.
// Events are System.Action here (Unity uses UnityAction; the game only subscribes lambdas and methods).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene : IEquatable<Scene>
    {
        readonly int m_Handle;
        internal Scene(int handle) { m_Handle = handle; }
        SceneManager.SceneData Data => SceneManager.Get(m_Handle);

        public int handle => m_Handle;
        public int buildIndex => Data?.buildIndex ?? -1;
        public string name => Data?.name;
        public bool isLoaded => Data?.loaded ?? false;
        public bool IsValid() => Data != null;
        public GameObject[] GetRootGameObjects()
        {
            int h = m_Handle;
            return EngineLoop.s_gameObjects.Where(g => g && g.m_sceneHandle == h && g.m_transform.m_parent == null).ToArray();
        }

        public static bool operator ==(Scene a, Scene b) => a.m_Handle == b.m_Handle;
        public static bool operator !=(Scene a, Scene b) => a.m_Handle != b.m_Handle;
        public bool Equals(Scene other) => m_Handle == other.m_Handle;
        public override bool Equals(object other) => other is Scene s && Equals(s);
        public override int GetHashCode() => m_Handle;
    }

    public static class SceneManager
    {
        internal sealed class SceneData { public int handle, buildIndex; public string name; public bool loaded, built; }
        sealed class Pending { public AsyncOperation op; public int buildIndex; public LoadSceneMode mode; public SceneData unload; }

        static readonly Dictionary<int, SceneData> s_all = new Dictionary<int, SceneData>();
        static readonly List<SceneData> s_loaded = new List<SceneData>();
        static readonly SortedDictionary<int, KeyValuePair<string, Action<Scene>>> s_registry = new SortedDictionary<int, KeyValuePair<string, Action<Scene>>>();
        static readonly List<Pending> s_pending = new List<Pending>();
        static int s_nextHandle, s_active, s_building, s_dontDestroy;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        internal static SceneData Get(int handle) => s_all.TryGetValue(handle, out var d) ? d : null;

        internal static void Register(int buildIndex, string name, Action<Scene> build) =>
            s_registry[buildIndex] = new KeyValuePair<string, Action<Scene>>(name, build);

        static SceneData NewScene(int buildIndex, string name, bool listed)
        {
            var d = new SceneData { handle = ++s_nextHandle, buildIndex = buildIndex, name = name, loaded = true };
            s_all[d.handle] = d;
            if (listed) s_loaded.Add(d);
            return d;
        }

        // A player always has a scene: the first one (build index 0) is there from the start.
        static void EnsureScene()
        {
            if (s_loaded.Count > 0) return;
            var d = NewScene(0, s_registry.TryGetValue(0, out var r) ? r.Key : "Untitled", true);
            s_active = d.handle;
        }
        internal static int TargetSceneHandle { get { if (s_building != 0) return s_building; EnsureScene(); return s_active; } }
        internal static int DontDestroyScene
        {
            get { if (s_dontDestroy == 0) s_dontDestroy = NewScene(-1, "DontDestroyOnLoad", false).handle; return s_dontDestroy; }
        }

        public static int sceneCount => s_loaded.Count;
        public static Scene GetActiveScene() { EnsureScene(); return new Scene(s_active); }
        public static Scene GetSceneAt(int index) { EnsureScene(); return new Scene(s_loaded[index].handle); }
        public static Scene GetSceneByBuildIndex(int buildIndex) => new Scene(s_loaded.FirstOrDefault(d => d.buildIndex == buildIndex)?.handle ?? 0);
        public static Scene GetSceneByName(string name) => new Scene(s_loaded.FirstOrDefault(d => d.name == name)?.handle ?? 0);

        public static bool SetActiveScene(Scene scene)
        {
            var d = Get(scene.handle);
            if (d == null || !d.loaded || d.handle == s_dontDestroy) { Debug.LogError("SceneManager.SetActiveScene failed; scene is not loaded and therefore cannot be set active"); return false; }
            if (d.handle == s_active) return true;
            var old = new Scene(s_active);
            s_active = d.handle;
            Fire(activeSceneChanged, old, scene);
            return true;
        }

        // ---- load / unload requests ----
        public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex, LoadSceneMode.Single);
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => Request(sceneBuildIndex, mode, false);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => Request(IndexOf(sceneName), mode, false);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) => Request(sceneBuildIndex, mode, true);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Request(IndexOf(sceneName), mode, true);

        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) => Unload(s_loaded.FirstOrDefault(d => d.buildIndex == sceneBuildIndex));
        public static AsyncOperation UnloadSceneAsync(string sceneName) => Unload(s_loaded.FirstOrDefault(d => d.name == sceneName));
        public static AsyncOperation UnloadSceneAsync(Scene scene) => Unload(s_loaded.FirstOrDefault(d => d.handle == scene.handle));

        static int IndexOf(string name)
        {
            foreach (var r in s_registry) if (r.Value.Key == name) return r.Key;
            return int.MinValue;
        }

        static AsyncOperation Request(int buildIndex, LoadSceneMode mode, bool async)
        {
            if (!s_registry.ContainsKey(buildIndex))
            {
                Debug.LogError($"Scene with build index {buildIndex} couldn't be loaded because it has not been added to the build settings");
                return null;
            }
            var p = new Pending { op = async ? new AsyncOperation() : null, buildIndex = buildIndex, mode = mode };
            s_pending.Add(p);
            return p.op;
        }

        static AsyncOperation Unload(SceneData d)
        {
            if (d == null || s_pending.Any(p => p.unload == d)) { Debug.LogError("Scene to unload is invalid"); return null; }
            if (s_loaded.Count <= 1) { Debug.LogError("Unloading the last loaded scene is not supported"); return null; }
            var p = new Pending { op = new AsyncOperation(), unload = d };
            s_pending.Add(p);
            return p.op;
        }

        // Called by EngineLoop at the end of each frame.
        internal static void ProcessPending()
        {
            while (s_pending.Count > 0)
            {
                var p = s_pending[0];
                if (p.op != null)
                {
                    if (Time.frameCount <= p.op.m_createdFrame) break;
                    p.op.progress = 0.9f;
                    if (p.unload == null && !p.op.allowSceneActivation) break;
                }
                s_pending.RemoveAt(0);
                if (p.unload != null) UnloadNow(p.unload); else LoadNow(p.buildIndex, p.mode);
                p.op?.Complete();
                p.op?.ResumeWaiters();
            }
        }

        static void LoadNow(int buildIndex, LoadSceneMode mode)
        {
            var reg = s_registry[buildIndex];
            var old = GetActiveScene();
            if (mode == LoadSceneMode.Single)
                foreach (var d in s_loaded.ToArray()) UnloadNow(d, true);
            var scene = NewScene(buildIndex, reg.Key, true);
            if (mode == LoadSceneMode.Single) s_active = scene.handle;
            Build(scene, reg.Value);
            if (mode == LoadSceneMode.Single) Fire(activeSceneChanged, old, new Scene(scene.handle));
            Fire(sceneLoaded, new Scene(scene.handle), mode);
        }

        static void Build(SceneData scene, Action<Scene> build)
        {
            scene.built = true;
            int outer = s_building;
            s_building = scene.handle;
            try { build?.Invoke(new Scene(scene.handle)); }
            catch (Exception e) { Debug.LogException(e); }
            finally { s_building = outer; }
        }

        internal static void LoadFirstScene()
        {
            if (!s_registry.TryGetValue(0, out var reg)) return;
            EnsureScene();
            var first = s_loaded[0];
            if (s_loaded.Count == 1 && first.buildIndex == 0 && !first.built)
            {
                first.name = reg.Key;
                Build(first, reg.Value);
                Fire(sceneLoaded, new Scene(first.handle), LoadSceneMode.Single);
            }
            else LoadNow(0, LoadSceneMode.Single);
        }

        static void UnloadNow(SceneData d, bool replacing = false)
        {
            if (!d.loaded) return;
            foreach (var go in new Scene(d.handle).GetRootGameObjects()) EngineLoop.DestroyNow(go);
            d.loaded = false;
            s_loaded.Remove(d);
            if (s_active == d.handle && !replacing && s_loaded.Count > 0)
            {
                s_active = s_loaded[0].handle;
                Fire(activeSceneChanged, new Scene(d.handle), new Scene(s_active));
            }
            Fire(sceneUnloaded, new Scene(d.handle));
        }

        static void Fire(Delegate handlers, params object[] args)
        {
            if (handlers == null) return;
            foreach (var h in handlers.GetInvocationList())
                try { h.DynamicInvoke(args); }
                catch (System.Reflection.TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }

        internal static void ResetAll()
        {
            s_all.Clear(); s_loaded.Clear(); s_registry.Clear(); s_pending.Clear();
            s_active = s_building = s_dontDestroy = 0;
        }
    }
}
