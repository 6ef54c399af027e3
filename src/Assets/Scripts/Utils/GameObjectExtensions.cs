using System;
using System.Collections;
using MideRel.Utils;
using RSG;
using UnityEngine;

// Global namespace, as its callers name it (no own namespace is seen by all of them).
public static class GameObjectExtensions
{
    private const float DEFAULT_ACTIVE_TIMEOUT = 5f;

    // True for a missing object and for one that was destroyed.
    public static bool IsNullOrDestroyed(this GameObject gameObject)
    {
        return ReferenceEquals(gameObject, null) || gameObject == null;
    }

    // Puts the object and all its children on the layer.
    public static void SetLayerRecursively(this GameObject gameObject, int layer)
    {
        gameObject.layer = layer;
        foreach (Transform child in gameObject.transform)
        {
            child.gameObject.SetLayerRecursively(layer);
        }
    }

    // Resolves on a later frame once the object is active in the hierarchy; rejects if it is destroyed or not active
    // within the timeout (seconds of real time).
    public static IPromise WaitForGameObjectActive(this GameObject gameObject, float timeoutSeconds = DEFAULT_ACTIVE_TIMEOUT)
    {
        var promise = new Promise();
        JBMonoHelper.HelperGameObject.StartCoroutine(InternalWaitForGameObjectActive(gameObject, timeoutSeconds, promise));
        return promise;
    }

    private static IEnumerator InternalWaitForGameObjectActive(GameObject gameObject, float timeoutSeconds, Promise promise)
    {
        float timeoutTime = Time.realtimeSinceStartup + timeoutSeconds;
        do
        {
            yield return null;

            if (gameObject.IsNullOrDestroyed())
            {
                promise.Reject(new InvalidOperationException("The game object was destroyed before it became active"));
                yield break;
            }

            if (Time.realtimeSinceStartup >= timeoutTime && !gameObject.activeInHierarchy)
            {
                promise.Reject(new TimeoutException(string.Format("{0} did not become active within {1} seconds", gameObject.name, timeoutSeconds)));
                yield break;
            }
        }
        while (!gameObject.activeInHierarchy);

        promise.Resolve();
    }
}
