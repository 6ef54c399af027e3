/*
 * Wraps coroutine waits in RSG promises. Each public wait creates a Promise whose executor starts
 * a coroutine on JBMonoHelper.HelperGameObject, and the coroutine calls resolve or reject when its
 * wait ends. A separate one-time hook logs every promise exception left unhandled.
 */
using System;
using System.Collections;
using System.Diagnostics;
using MideRel.Utils;
using RSG;
using UnityEngine;

namespace Assets.Scripts.Utils
{
    public static class PromiseUtils
    {
        /// <summary>
        /// Stops repeated calls from attaching the logging handler twice.
        /// </summary>
        private static bool _didRegisterToUnhandledExceptions;

        public static void ListenToUnhandledPromiseExceptions()
        {
            if (_didRegisterToUnhandledExceptions)
            {
                return;
            }

            Promise.UnhandledException += delegate(object sender, ExceptionEventArgs args)
            {
                UnityEngine.Debug.LogErrorFormat("Caught unhandled promise exception on object {0}! Exception:\n{1}", sender, args.Exception);
            };
            _didRegisterToUnhandledExceptions = true;
        }

        /// <summary>
        /// Checks the condition synchronously first, so one that is already true resolves without a
        /// coroutine. Otherwise it polls once per frame against real time and rejects after timeout
        /// seconds. A non-positive timeout throws before any promise exists.
        /// </summary>
        public static IPromise WaitForCondition(Func<bool> condition, float timeout = 5f)
        {
            if (timeout <= 0f)
            {
                throw new Exception("Timeout must be positive number");
            }
            return new Promise(delegate(Action resolve, Action<Exception> reject)
            {
                if (condition())
                {
                    resolve();
                }
                else
                {
                    // Captured here so the timeout error shows the caller's stack, not the
                    // coroutine's.
                    StackTrace stacktraceSnapshot = new StackTrace();
                    JBMonoHelper.HelperGameObject.StartCoroutine(InternalWaitForCondition(condition, resolve, reject, timeout, stacktraceSnapshot));
                }
            });
        }

        private static IEnumerator InternalWaitForCondition(Func<bool> condition, Action actionToInvoke, Action<Exception> reject, float timeout, StackTrace stacktraceSnapshot)
        {
            // If this guard exits, neither resolve nor reject runs and the promise stays pending.
            if (actionToInvoke == null || timeout <= 0f)
            {
                yield break;
            }
            float timeoutTime = Time.realtimeSinceStartup + timeout;
            while (!condition())
            {
                if (Time.realtimeSinceStartup >= timeoutTime)
                {
                    reject.SafeInvoke(new Exception(string.Format("InternalWaitForCondition Timed out\nStacktrace: {0}", stacktraceSnapshot)));
                    yield break;
                }
                yield return null;
            }
            actionToInvoke.SafeInvoke();
        }

        public static IPromise WaitForEndOfFrame(int frameAmount = 1)
        {
            // Clamped to at least one. Each yield of null resumes on a later frame, so a
            // frameAmount of 3 resolves three frames later.
            frameAmount = Mathf.Max(1, frameAmount);
            return new Promise(delegate(Action resolve, Action<Exception> reject)
            {
                JBMonoHelper.HelperGameObject.StartCoroutine(InternalWaitForEndOfFrameCoroutine(resolve, frameAmount));
            });
        }

        private static IEnumerator InternalWaitForEndOfFrameCoroutine(Action callback, int frameAmount = 1)
        {
            for (int waitAmountIndex = 0; waitAmountIndex < frameAmount; waitAmountIndex++)
            {
                yield return null;
            }

            callback.SafeInvoke();
        }

        /// <summary>
        /// An extension on float, so 2f.WaitFor() resolves after the wait; it never rejects.
        /// </summary>
        public static IPromise WaitFor(this float duration)
        {
            return new Promise(delegate(Action resolve, Action<Exception> reject)
            {
                JBMonoHelper.HelperGameObject.StartCoroutine(InternalWaitFor(duration, resolve));
            });
        }

        private static IEnumerator InternalWaitFor(float duration, Action callback)
        {
            yield return new WaitForSecondsRealTime(duration);
            callback.SafeInvoke();
        }
    }
}
