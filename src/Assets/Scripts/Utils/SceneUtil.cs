using System;
using System.Collections;
using System.Collections.Generic;
using MideRel.Utils;
using RSG;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Assets.Scripts.Utils
{
    // Additive scene loading by build index (see Scenes) through SceneManager: loads a scene only if it is neither
    // loaded nor already being loaded, and lets callers wait for scenes with promises.
    public static class SceneUtil
    {
        public static class SceneId
        {
            // The scene PopupManager lives in.
            public const int LobbyUi = Scenes.SharedElements;
        }

        public static class AdditiveSceneType
        {
            public const int METASTORE = Scenes.StoreAnimations;
        }

        private static readonly Dictionary<int, Promise> PendingLoads = new Dictionary<int, Promise>();

        static SceneUtil()
        {
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        public static bool IsPlaying
        {
            get { return Application.isPlaying; }
        }

        public static bool IsSceneLoaded(int sceneBuildIndex)
        {
            return SceneManager.GetSceneByBuildIndex(sceneBuildIndex).isLoaded;
        }

        public static IEnumerable<Scene> GetActiveScenesInHierarchy()
        {
            var scenes = new List<Scene>();
            for (int i = 0; i < SceneManager.sceneCount; i++)
            {
                Scene scene = SceneManager.GetSceneAt(i);
                if (scene.isLoaded)
                {
                    scenes.Add(scene);
                }
            }

            return scenes;
        }

        // Starts loading the scene additively unless it is loaded or loading; false if nothing was started.
        public static bool TryLoadSceneAdditive(int sceneBuildIndex, bool async = true)
        {
            if (IsSceneLoaded(sceneBuildIndex) || PendingLoads.ContainsKey(sceneBuildIndex))
            {
                return false;
            }

            return StartLoad(sceneBuildIndex, async).CurState == PromiseState.Pending;
        }

        public static IPromise EnsureScenesLoadAdditive(params int[] sceneBuildIndices)
        {
            var loads = new List<IPromise>();
            foreach (int sceneBuildIndex in sceneBuildIndices)
            {
                if (IsSceneLoaded(sceneBuildIndex))
                {
                    continue;
                }

                Promise pendingLoad;
                loads.Add(PendingLoads.TryGetValue(sceneBuildIndex, out pendingLoad)
                    ? pendingLoad
                    : StartLoad(sceneBuildIndex, true));
            }

            return Promise.All(loads);
        }

        public static void EnsureScenesLoadAdditiveBeforeAction(Action action, params int[] sceneBuildIndices)
        {
            EnsureScenesLoadAdditive(sceneBuildIndices)
                .Then(action)
                .Catch(exception => Debug.LogException(exception));
        }

        public static IEnumerator UnloadScenes(params int[] sceneBuildIndices)
        {
            var operations = new List<AsyncOperation>();
            foreach (int sceneBuildIndex in sceneBuildIndices)
            {
                if (!IsSceneLoaded(sceneBuildIndex))
                {
                    continue;
                }

                AsyncOperation operation = SceneManager.UnloadSceneAsync(sceneBuildIndex);
                if (operation != null)
                {
                    operations.Add(operation);
                }
            }

            foreach (AsyncOperation operation in operations)
            {
                yield return operation;
            }
        }

        public static IPromise WaitForScene(int sceneBuildIndex, float timeoutSeconds)
        {
            return WaitFor(() => IsSceneLoaded(sceneBuildIndex), timeoutSeconds,
                string.Format("Scene {0} was not loaded within {1} seconds", sceneBuildIndex, timeoutSeconds));
        }

        public static IPromise WaitForActiveScene(int[] sceneBuildIndices, float timeoutSeconds)
        {
            return WaitFor(() => Array.IndexOf(sceneBuildIndices, SceneManager.GetActiveScene().buildIndex) >= 0, timeoutSeconds,
                string.Format("None of scenes {0} became active within {1} seconds", string.Join(",", sceneBuildIndices), timeoutSeconds));
        }

        private static Promise StartLoad(int sceneBuildIndex, bool async)
        {
            var promise = new Promise();
            PendingLoads[sceneBuildIndex] = promise;

            bool started;
            if (async)
            {
                started = SceneManager.LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Additive) != null;
            }
            else
            {
                SceneManager.LoadScene(sceneBuildIndex, LoadSceneMode.Additive);
                started = true;
            }

            if (!started)
            {
                PendingLoads.Remove(sceneBuildIndex);
                promise.Reject(new InvalidOperationException(string.Format("Scene {0} could not be loaded", sceneBuildIndex)));
            }

            return promise;
        }

        private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            Promise pendingLoad;
            if (!PendingLoads.TryGetValue(scene.buildIndex, out pendingLoad))
            {
                return;
            }

            PendingLoads.Remove(scene.buildIndex);
            pendingLoad.Resolve();
        }

        private static IPromise WaitFor(Func<bool> condition, float timeoutSeconds, string timeoutMessage)
        {
            var promise = new Promise();
            if (condition())
            {
                promise.Resolve();
                return promise;
            }

            JBMonoHelper.HelperGameObject.StartCoroutine(InternalWaitFor(condition, timeoutSeconds, timeoutMessage, promise));
            return promise;
        }

        private static IEnumerator InternalWaitFor(Func<bool> condition, float timeoutSeconds, string timeoutMessage, Promise promise)
        {
            float timeoutTime = Time.realtimeSinceStartup + timeoutSeconds;
            while (!condition())
            {
                if (Time.realtimeSinceStartup >= timeoutTime)
                {
                    promise.Reject(new TimeoutException(timeoutMessage));
                    yield break;
                }

                yield return null;
            }

            promise.Resolve();
        }
    }
}
