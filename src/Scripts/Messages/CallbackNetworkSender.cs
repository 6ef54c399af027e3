/*
 * NetworkSender whose payload is written by an assignable delegate; with none set, WriteMessage
 * returns false.
 */
using System;
using UnityEngine.Networking;

public class CallbackNetworkSender : NetworkSender
{
    public Func<NetworkWriter, bool> WriteMessageCallback;

    protected override bool WriteMessage(NetworkWriter writer)
    {
        return WriteMessageCallback != null && WriteMessageCallback.Invoke(writer);
    }
}
