/*
 * A base component that periodically sends a message built by a subclass over one network channel,
 * from the server to the owning client or from a client to the server. AddToGameObject creates and
 * configures the sender. Start turns the send interval into a count of fixed steps, and
 * FixedUpdate calls SendData each time that count is reached. Subclasses supply WriteMessage,
 * which fills the shared writer and reports whether there is anything to send.
 */
using Assets.Scripts.Player.Controller;
using UnityEngine;
using UnityEngine.Networking;

public abstract class NetworkSender : MonoBehaviour
{
    float                _sendInterval;
    bool                 _isServerSender;
    int                  _fixedFrameRate;
    int                  _fixedFrameCounter;
    INetworkBehaviour   _attachedNetowrkBehaviour;

    protected abstract bool WriteMessage(NetworkWriter writer);

    protected readonly NetworkWriter NetworkWriter = new NetworkWriter();

    protected int Channel { get; private set; }

    public static T AddToGameObject<T>(INetworkBehaviour toAdd, float sendInterval, short channel, bool isServerSender) where T : NetworkSender
    {
        if(toAdd.gameObject.IsNullOrDestroyed())
        {
            throw new System.Exception("Tried to add NetworkSender to a null or destroyed gameObject");
        }

        // A server-side sender can only be created while running as server.
        if(isServerSender && !WelrenexNetworkManager.IsServer)
        {
            throw new System.Exception("Tried to add server sided sender on non-server!");
        }

        T newSender = toAdd.gameObject.AddComponent<T>();
        newSender._attachedNetowrkBehaviour = toAdd;
        newSender._sendInterval             = sendInterval;
        newSender.Channel                       = channel;
        newSender._isServerSender               = isServerSender;

        return newSender;
    }
    
    protected virtual void Start()
    {
        TrySetupTimeIntervalSending();
    }

    void FixedUpdate()
    {
        TrySendFrameIntervalUpdate();
    }

    void TrySendFrameIntervalUpdate()
    {
        _fixedFrameCounter++;
        // Sends on every _fixedFrameRate-th fixed step; with a rate of 0 or 1 it sends on every
        // step.
        if(_fixedFrameCounter < _fixedFrameRate)
        {
            return;
        }

        _fixedFrameCounter = 0;
        SendData();
    }

    void TrySetupTimeIntervalSending()
    {
        // Rejects send rates above the target frame rate; for example, an interval of 0.01 is 100
        // Hz and is destroyed at 60 fps. With no positive target frame rate the check is skipped.
        if(Application.targetFrameRate > 0 && 1f / _sendInterval > Application.targetFrameRate)
        {
            Debug.LogErrorFormat("Attempted to start IntervalNetworkSender in {0}hz while game is running on {1}hz!", 1f / _sendInterval, Application.targetFrameRate);
            Destroy(this);
            return;
        }

        // Converts seconds into fixed steps; for example, interval 0.1 with fixedDeltaTime 0.02
        // gives 5, so a send happens every fifth FixedUpdate.
        _fixedFrameRate = Mathf.RoundToInt(_sendInterval / Time.fixedDeltaTime);
    }

    NetworkConnection GetConnection()
    {
        if(_isServerSender)
        {
            // Server senders target the connection of the client that the attached behaviour
            // belongs to; client senders use the client's ready connection to the server.
            return _attachedNetowrkBehaviour.connectionToClient;
        }
        return ClientScene.readyConnection;
    }

    protected virtual void SendData()
    {
        NetworkConnection connection = GetConnection();
        if(connection == null || !connection.isReady)
        {
            return;
        }

        // The same writer instance is reused for every send; a false result from WriteMessage
        // skips the send.
        if(WriteMessage(NetworkWriter))
        {
            connection.SendWriter(NetworkWriter, Channel);
        }
    }
}
