using System;
using System.Collections;
using MideRel.Utils;
using UnityEngine;
using UnityEngine.Networking;

// Global namespace, as its callers name it (no own namespace is seen by all of them).
// Network timing and lookup helpers for UNet connections. Delays are measured against the transport's network
// clock (the sender stamps NetworkTransport.GetNetworkTimestamp into its message); ping and loss come from the
// transport's statistics of the connection.
public static class NetworkUtil
{
    private const int DEFAULT_FIND_ATTEMPTS = 3;
    private const float DEFAULT_FIND_INTERVAL = 0.5f;

    // Looks for a spawned object on this client, retrying while it has not arrived yet; the callback gets the
    // object, or null once every attempt failed.
    public static Coroutine FindLocalClientObject(NetworkInstanceId netId, Action<GameObject> callback,
        int attempts = DEFAULT_FIND_ATTEMPTS, float interval = DEFAULT_FIND_INTERVAL)
    {
        return JBMonoHelper.HelperGameObject.StartCoroutine(InternalFindLocalClientObject(netId, callback, attempts, interval));
    }

    public static void StopFindLocalClientObject(Coroutine findCoroutine)
    {
        if (findCoroutine != null)
        {
            JBMonoHelper.HelperGameObject.StopCoroutine(findCoroutine);
        }
    }

    public static float GetDelay(NetworkConnection connection, int remoteTimestamp)
    {
        if (connection == null)
        {
            return 0f;
        }

        byte error;
        return Mathf.Max(0, NetworkTransport.GetRemoteDelayTimeMS(connection.hostId, connection.connectionId, remoteTimestamp, out error)) / 1000f;
    }

    public static float GetDelayForLocalPlayer(int remoteTimestamp)
    {
        return GetDelay(ClientScene.readyConnection, remoteTimestamp);
    }

    public static float GetRoundTripTimeInSeconds(NetworkConnection connection)
    {
        return GetPingInMilliseconds(connection) / 1000f;
    }

    public static float GetPingInSeconds(NetworkConnection connection)
    {
        return GetPingInMilliseconds(connection) / 1000f;
    }

    public static float GetPingInMilliseconds(NetworkConnection connection)
    {
        if (connection == null)
        {
            return 0f;
        }

        byte error;
        return NetworkTransport.GetCurrentRTT(connection.hostId, connection.connectionId, out error);
    }

    public static float GetPingInMillisecondsForLocalPlayer()
    {
        return GetPingInMilliseconds(ClientScene.readyConnection);
    }

    // A fraction (0..1) of the packets sent to the server that were lost.
    public static float GetPacketLossPercentageForLocalPlayer()
    {
        var connection = ClientScene.readyConnection;
        if (connection == null)
        {
            return 0f;
        }

        byte error;
        return NetworkTransport.GetOutgoingPacketNetworkLossPercent(connection.hostId, connection.connectionId, out error) / 100f;
    }

    private static IEnumerator InternalFindLocalClientObject(NetworkInstanceId netId, Action<GameObject> callback, int attempts, float interval)
    {
        for (int attempt = 0; attempt < Mathf.Max(1, attempts); attempt++)
        {
            if (attempt > 0)
            {
                yield return new WaitForSeconds(interval);
            }

            GameObject found = ClientScene.FindLocalObject(netId);
            if (found != null)
            {
                callback(found);
                yield break;
            }
        }

        callback(null);
    }
}
