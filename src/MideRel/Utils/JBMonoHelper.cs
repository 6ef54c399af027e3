using System;
using System.Collections;
using MideRel.Coroutines;
using MideRel.Coroutines.Yields;
using UnityEngine;

namespace MideRel.Utils
{
    // Hosts coroutines and frame/application callbacks for code that has no MonoBehaviour of its own: one GameObject,
    // kept across scene loads, created on first use.
    public class JBMonoHelper : MonoBehaviour
    {
        #region Static

        private const string HELPER_GAME_OBJECT_NAME = "JBMonoHelper";

        private static JBMonoHelper _helperGameObject;

        public static JBMonoHelper HelperGameObject
        {
            get
            {
                if (_helperGameObject == null)
                {
                    var helperObject = new GameObject(HELPER_GAME_OBJECT_NAME);
                    DontDestroyOnLoad(helperObject);
                    _helperGameObject = helperObject.AddComponent<JBMonoHelper>();
                }

                return _helperGameObject;
            }
        }

        #endregion

        #region Events

        public event Action OnUpdateFrame;
        public event Action<bool> ApplicationPause;
        public event Action ApplicationQuit;

        #endregion

        private readonly JBCoroutineYielder _jellyCoroutines = new JBCoroutineYielder();

        #region Jelly Coroutines

        public JellyCoroutine<T> StartJellyCoroutine<T>(IEnumerator routine, Action<T> valueCallback = null)
        {
            return _jellyCoroutines.StartCoroutine(routine, valueCallback);
        }

        public JellyCoroutine StartJellyCoroutine(IEnumerator routine)
        {
            return _jellyCoroutines.StartCoroutine(routine);
        }

        #endregion

        #region Unity Callbacks

        private void Update()
        {
            _jellyCoroutines.ProcessCoroutines();
            OnUpdateFrame.SafeInvoke();
        }

        private void OnApplicationPause(bool isPaused)
        {
            ApplicationPause.SafeInvoke(isPaused);
        }

        private void OnApplicationQuit()
        {
            ApplicationQuit.SafeInvoke();
        }

        private void OnDestroy()
        {
            if (_helperGameObject == this)
            {
                _helperGameObject = null;
            }
        }

        #endregion
    }
}
