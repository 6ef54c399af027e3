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

        // The callbacks belong to the program, not to this object: a helper made again after the old one was destroyed
        // keeps serving the static code that subscribed (request marshals, notification setup).
        private static Action _onUpdateFrame;
        private static Action<bool> _applicationPause;
        private static Action _applicationQuit;

        public event Action OnUpdateFrame { add { _onUpdateFrame += value; } remove { _onUpdateFrame -= value; } }
        public event Action<bool> ApplicationPause { add { _applicationPause += value; } remove { _applicationPause -= value; } }
        public event Action ApplicationQuit { add { _applicationQuit += value; } remove { _applicationQuit -= value; } }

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
            _onUpdateFrame.SafeInvoke();
        }

        private void OnApplicationPause(bool isPaused)
        {
            _applicationPause.SafeInvoke(isPaused);
        }

        private void OnApplicationQuit()
        {
            _applicationQuit.SafeInvoke();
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
