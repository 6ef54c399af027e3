using System;
using System.Collections;
using System.Threading.Tasks;
using CobraNewtonsoft.Json;
using RSG;
using UnityEngine;

namespace MideRel.Utils
{
    // JSON through the game's Json.NET layer. Deserializing text that is not valid JSON for the type gives null (default),
    // so callers can tell a response they cannot read.
    public static class JsonUtil
    {
        public static string Serialize(object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        public static T Deserialize<T>(string json)
        {
            object value = Deserialize(json, typeof(T));
            return value is T typedValue ? typedValue : default(T);
        }

        public static object Deserialize(string json, Type type)
        {
            if (string.IsNullOrEmpty(json) || type == null)
            {
                return null;
            }

            try
            {
                return JsonConvert.DeserializeObject(json, type);
            }
            catch (Exception exception)
            {
                Debug.LogWarning(string.Format("JsonUtil: unable to deserialize to {0}: {1}", type.Name, exception.Message));
                return null;
            }
        }

        // Deserializes into a promise. With useThread the parsing runs on a worker thread and the promise settles on the
        // main thread, in a later frame; otherwise it settles before returning.
        public static IPromise<T> DeserializeAsync<T>(string json, bool useThread = false)
        {
            var promise = new Promise<T>();

            if (!useThread)
            {
                Settle(promise, () => JsonConvert.DeserializeObject<T>(json));
                return promise;
            }

            Task<T> task = Task.Run(() => JsonConvert.DeserializeObject<T>(json));
            JBMonoHelper.HelperGameObject.StartCoroutine(WaitForTask(task, promise));
            return promise;
        }

        private static IEnumerator WaitForTask<T>(Task<T> task, Promise<T> promise)
        {
            while (!task.IsCompleted)
            {
                yield return null;
            }

            Settle(promise, () => task.GetAwaiter().GetResult());
        }

        private static void Settle<T>(Promise<T> promise, Func<T> getValue)
        {
            T value;
            try
            {
                value = getValue();
            }
            catch (Exception exception)
            {
                promise.Reject(exception);
                return;
            }

            promise.Resolve(value);
        }
    }
}
