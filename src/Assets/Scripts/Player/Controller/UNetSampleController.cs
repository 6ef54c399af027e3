using Assets.Scripts.Networking;
using Assets.Scripts.Networking.V2;
using UnityEngine;

/// <summary>
/// Base for a client-predicted, server-authoritative entity. The local player simulates its own
/// input each fixed tick and sends it to the server. The server executes the inputs in frame order
/// and periodically sends back the resulting state, stamped with the last executed frame.
/// </summary>
public abstract class CobraNetworkEntity<TInput, TState, TCommand> : GenericNetworkBehaviour
    where TInput : CobraNetworkSerializedObject, new()
    where TState : CobraNetworkSerializedObject, new()
    where TCommand : CobraCommand<TInput, TState>, new()
{
    [Tooltip("Amount of input messages to send the server each second (A number lower than the amount of fixedupdates in a second will cause queueing)")]
    [SerializeField][Range(1, 60)]    private int	_inputsSentToServerPerSecond = 40;
    [Tooltip("The amount of state updates of the unit to send to it's controlling client in a second")]
    [SerializeField][Range(1, 60)]    private int	_statesSentToControllerPerSecond = 20;

    [Tooltip ("The maximum amount of input commands that can be queued on the client before we begin dropping old inputs")]
    [SerializeField][Range(1, 50)]    private int _maxQueuedInputCommands = 10;

    [Tooltip ("The maximum amount of input commands that can be queued on the server before we begin dropping old inputs")]
    [SerializeField][Range(5, 60)]    private int _maxQueuedInputCommandsToProcessOnServer = 10;

    [SerializeField][Tooltip ("The maximum amount of input commands that can be queued on the server before we begin dropping old inputs")]
    private int _maxQueuedInputCommandsToSpeedUpOnServer = 7;
    
    private float       _nextTimeToSendStateToControllingClient;
    private float       _nextTimeToSendQueuedInputsToServer;
    private float       _nextTimeToProcessInputBufferOnServer;
    private int         _lastConfirmedReceivedServerStateFrame;

    private readonly System.Collections.Generic.Queue<TCommand>     _sendCommandQueue    = new System.Collections.Generic.Queue<TCommand>();
    private readonly System.Collections.Generic.List<TCommand>      _serverInputBuffer   = new System.Collections.Generic.List<TCommand>();
    private          int                                             _lastProcessedClientInputFrame = -1;

    protected TCommand                                               LatestServerState = new TCommand();
    protected readonly System.Collections.Generic.Queue<TCommand>    PredictedCommands = new System.Collections.Generic.Queue<TCommand>();

    private void OnValidate()
    {
        // Note this doesn't work to enforce validation on the editor inspector
        _maxQueuedInputCommandsToSpeedUpOnServer = Mathf.Clamp(_maxQueuedInputCommandsToSpeedUpOnServer, 0, _maxQueuedInputCommandsToProcessOnServer - 1);
    }

    /// <summary>
    /// Must be implemented by derived classes to interpret controller
    /// state and apply it to entity
    /// </summary>
    /// <param name="stateToWriteTo"></param>
    protected abstract void WriteCurrentEntityState(TState stateToWriteTo);

    /// <summary>
    /// Derived Networked nodes must implement this method and return input commands for any controller they represent
    /// </summary>
    /// <returns>TCharacterControllerInput? - null indicates there are no inputs at the current simulation advancement</returns>
    protected abstract TInput GetClientInput();

    /// <summary>
    /// Must be implemented by derived classes to interpret network
    /// instructions for controlled entity and apply it to controller
    /// </summary>
    /// <param name="serverState"></param>
    protected abstract void ResetToCommandState(TState serverState);

    /// <summary>
    /// Update the controlled entity's state with the given movement instruction
    /// </summary>
    /// <param name="command"></param>
    protected abstract void ExecuteCommand(TCommand command);

    /// <summary>
    /// The last frame this controller ran
    /// </summary>
    protected int ClientFrame { get; private set; }

    /// <summary>
    /// The command type that this entity handles
    /// </summary>
    protected abstract GameNetworkMessageType HandledCommandType {
        get;
    }

    /// <summary>
    /// Called once per fixed update at the start of current simulation advancement
    /// </summary>
    private void FixedUpdate()
    {
        // Client prediction runs before server processing within the same fixed tick; in host mode
        // both run on this one instance.
        ClientFixedUpdate();
        ServerFixedUpdate();
    }

    /// <summary>
    /// Called once per graphics update after the Fixed Update
    /// </summary>
    protected virtual void Update()
    {
        ClientUpdate();
        ServerUpdate();
    }

    /// <summary>
    /// Runs one predicted simulation tick for the local player
    /// </summary>
    private void InternalSimulateController()
    {
        // Get inputs for this movement tick, the method defines how input is retrieved by the implementing class
        TInput input = GetClientInput();

        // A null input means no tick happens this step, so no command is made and ClientFrame
        // stays the same.
        if (input == null)
        {
            return;
        }

        TCommand moveCommand = new TCommand();
        moveCommand.Input = input;
        // The frame stamp lets the server order and deduplicate inputs, and it comes back on the
        // server state for reconciliation.
        moveCommand.Input.Frame = ClientFrame;
        ExecuteCommand(moveCommand);

        // Increment timestep
        ClientFrame += 1;

        // In host mode we don't need to reconcile, as state is shared by the server and client already
        if( isServer == true )
        {
            // The host has already executed on the authoritative state, so nothing is queued for
            // sending or kept for prediction.
            return;
        }

        // The post-execution state is captured so it can later be compared against the server's
        // state for the same frame.
        WriteCurrentEntityState(moveCommand.State);

        moveCommand.IsFirstExecution = false;

        // Queue the movement command to send to the server
        _sendCommandQueue.Enqueue( moveCommand );

        // Save off the state for this simulation tick so we can compare
        // the result with a correcting state from the server
        PredictedCommands.Enqueue( moveCommand );

        // Trim arrays if we're maintaining too long a queue buildup
        while( _sendCommandQueue.Count > _maxQueuedInputCommands ) {
            Debug.LogWarning( "Dropped queued command to send, buffer full.", gameObject );
            _sendCommandQueue.Dequeue();
        }
    }

    /// <summary>
    /// Process instructions received from the server for the controlling client
    /// </summary>
    /// <param name="netMsg"></param>
    private void ClientHandleControllerStateChanged(UnityEngine.Networking.NetworkMessage netMsg)
    {
        var state = LatestServerState.State;
        state.Read(netMsg.reader);

        // The frame is only known after reading, so the state is read into LatestServerState in
        // place before this check. A frame not newer than the last accepted one skips the
        // callback. Zero means nothing has been accepted yet.
        if (_lastConfirmedReceivedServerStateFrame != 0 && _lastConfirmedReceivedServerStateFrame >= LatestServerState.State.Frame)
        {
            return;
        }

        _lastConfirmedReceivedServerStateFrame = LatestServerState.State.Frame;

        OnLatestServerStateChanged(LatestServerState);
    }

    protected virtual void OnLatestServerStateChanged(TCommand latestServerState)
    {

    }

    protected virtual void ClientFixedUpdate()
    {
        // Local player doesn't need reconciliation when it's running on the same instance as the local client
        // It is however as far as the server is concerned an external client, so we still need to update the
        // server via commands
        if( isClient != true || isLocalPlayer != true )
        {
            return;
        }

        InternalSimulateController();
    }

    /// <summary>
    /// Non non-fixed-time update that runs independent of the movement simulation
    /// </summary>
    private void ClientUpdate()
    {
        // Only the local player should run the initial forward simulation
        if( isClient != true || isLocalPlayer != true ) {
            return;
        }

        // Send current entity controls to server once per interval
        if( _nextTimeToSendQueuedInputsToServer <= 0 || _nextTimeToSendQueuedInputsToServer > Time.time ) {
            return;
        }

        // Send controller messages to server
        SendInputsToServer();

        // Time at which we can next send to server
        SetNextSendQueuedInputsTime();
    }

    private void SendInputsToServer()
    {
        if (isClient == false || connectionToServer == null)
        {
            return;
        }

        // No inputs available
        if (_sendCommandQueue.Count == 0)
        {
            return;
        }

        // Submit controls to server
        UnityEngine.Networking.NetworkWriter writer = new UnityEngine.Networking.NetworkWriter();

        // Create a custom message
        writer.StartMessage((short)HandledCommandType);

        // The count goes out as one byte. It stays within range because the queue is capped at
        // _maxQueuedInputCommands, which is at most 50.
        writer.Write((byte)_sendCommandQueue.Count);

        while (_sendCommandQueue.Count > 0)
        {
            var commandToSend = _sendCommandQueue.Dequeue();
            var input = commandToSend.Input;
            input.Write(writer);
        }

        // Finalize the message with its size and send to server
        writer.FinishMessage();
        // Inputs go over an unreliable channel. A lost batch is not resent, and the server skips
        // anything at or below its last processed frame.
        connectionToServer.SendWriter(writer, UnityEngine.Networking.Channels.DefaultUnreliable);
        connectionToServer.FlushChannels();
    }

    public override void OnStartLocalPlayer()
    {
        // If the server is the local client it handles this via its OnStartServer function, so we don't.
        if (isServer)
        {
            // Zero disables state sends, because ServerUpdate only sends while the next send time
            // is positive. This overrides the time that OnStartServer set.
            _nextTimeToSendStateToControllingClient = 0.0f;
            return;
        }

        // Setup receive state from server handler without OnStartServer,
        // in which we'll set up to receive spawn and control instructions
        connectionToServer.RegisterHandler((short)HandledCommandType, ClientHandleControllerStateChanged);

        // Time at which we can next send to server
        SetNextSendQueuedInputsTime();
    }

    private void SetNextSendQueuedInputsTime()
    {
        // For example, 40 inputs per second gives a send every 0.025 seconds.
        _nextTimeToSendQueuedInputsToServer = Time.time + 1.0f / _inputsSentToServerPerSecond;
    }

    private void SetNextSendControllerStateTime()
    {
        _nextTimeToSendStateToControllingClient = Time.time + 1.0f / _statesSentToControllerPerSecond;
    }

    public override void OnStartServer()
    {
        // Setup control message handler for server
        Network.connectionToClient.RegisterHandler((short)HandledCommandType, ServerHandlePlayerInput);

        SetNextSendControllerStateTime();
    }

    /// <summary>
    /// Add the input info to a queue to simulate on the server
    /// </summary>
    /// <param name="netMsg"></param>
    private static void ServerHandlePlayerInput(UnityEngine.Networking.NetworkMessage netMsg)
    {
        int count = netMsg.reader.ReadByte();
        if (count == 0)
        {
            Debug.LogWarning("Received ServerHandlePlayerInput message without any queued inputs.");
            return;
        }
        
        // Inputs are always applied to the connection's first player controller.
        GameObject playerGameObject = netMsg.conn.playerControllers[0].gameObject;
        if (playerGameObject == null)
        {
            return;
        }

        var controller = playerGameObject.GetComponent<CobraNetworkEntity<TInput, TState, TCommand>>();
        try
        {
            for (int i = 0; i < count; ++i)
            {
                TCommand _serverCommand = new TCommand();
                controller.PreprocessIncomingClientInputOnServer(_serverCommand.Input);

                var input = _serverCommand.Input;
                input.Read(netMsg.reader);
                // -1 means nothing has been processed yet. Inputs at or below the last executed
                // frame are skipped, so duplicates and late batches never run twice.
                if (controller._lastProcessedClientInputFrame != -1 && controller._lastProcessedClientInputFrame >= _serverCommand.Input.Frame)
                {
                    continue;
                }

                controller.PostprocessIncomingClientInputOnServer(_serverCommand.Input);

                // Add inputs to buffer, sorting by frame number of input
                controller._serverInputBuffer.Add(_serverCommand);

                // Drops the front entry when over the cap. The buffer is sorted by frame after
                // each message, so the front holds the lowest frames.
                if (controller._serverInputBuffer.Count > controller._maxQueuedInputCommandsToProcessOnServer)
                {
                    controller._serverInputBuffer.RemoveAt(0);
                }
            }
            // Keeps execution in frame order even when batches arrive out of order.
            controller._serverInputBuffer.Sort((command, command1) => command.Input.Frame.CompareTo(command1.Input.Frame));
        }
        catch (System.Exception inputException)
        {
            controller.HandleInputException(inputException);
        }
    }

    private void ExecuteCommandServer(TCommand command)
    {
        _lastProcessedClientInputFrame = command.Input.Frame;
        // ClientFrame on the server follows the executed input so that the state sent back is
        // stamped with that frame.
        ClientFrame = command.Input.Frame;
        ExecuteCommand(command);
    }

    protected virtual void HandleInputException(System.Exception inputException)
    {
        Debug.LogError(string.Format("Received bad input: {0}", inputException));
    }

    protected virtual void PostprocessIncomingClientInputOnServer(TInput input)
    {
    }

    protected virtual void PreprocessIncomingClientInputOnServer(TInput input)
    {
    }

    /// <summary>
    /// Send the latest server state to the controlling client for validation against prediction
    /// </summary>
    protected virtual void SendStateToController()
    {
        if (!connectionToClient.isConnected || !connectionToClient.isReady)
        {
            return;
        }

        // Update the controlling client with their controlled character entity's current and last received input states
        UnityEngine.Networking.NetworkWriter writer = new UnityEngine.Networking.NetworkWriter();
        TState stateToSend = new TState();
        WriteCurrentEntityState(stateToSend);
        // The client compares this frame against its PredictedCommands.
        stateToSend.Frame = ClientFrame;

        // Create a custom message
        writer.StartMessage((short)HandledCommandType);
        stateToSend.Write(writer);

        // Finalize the message with its size and send to the controlling client
        writer.FinishMessage();
        connectionToClient.SendWriter(writer, 2);
        connectionToClient.FlushChannels();
    }

    /// <summary>
    /// Non non-fixed-time update that runs independent of the movement simulation
    /// </summary>
    private void ServerUpdate()
    {
        // All calculations run on server - clients control their movements
        if (isServer == false)
        {
            return;
        }

        // Send a controller state per interval
        if (_nextTimeToSendStateToControllingClient > 0 && _nextTimeToSendStateToControllingClient < Time.time)
        {
            SendStateToController();
            SetNextSendControllerStateTime();
        }
    }

    /// <summary>
    /// Called once per fixed update at the start of current simulation advancement
    /// </summary>
    private void ServerFixedUpdate()
    {
        // Only server runs the world physics
        if( isServer != true )
        {
            return;
        }

        ProcessInputQueueOnServer();
    }

    /// <summary>
    /// Process input buffer on the server, executing ticks as needed,
    /// but ensuring to drop difference needed to maintain a full buffer
    /// </summary>
    private void ProcessInputQueueOnServer()
    {
        if (_serverInputBuffer.Count <= 0)
        {
            return;
        } 

        // Below the threshold, one input runs per fixed tick; at or above it, up to three run so
        // the backlog drains. For example, with a threshold of 7 and 8 buffered inputs, 3 run this
        // tick.
        int inputsToProcessSimultaneous = _serverInputBuffer.Count < _maxQueuedInputCommandsToSpeedUpOnServer
            ? 1
            : 3;
        inputsToProcessSimultaneous = Mathf.Min(inputsToProcessSimultaneous, _serverInputBuffer.Count);

        // Execute instructions
        for (; inputsToProcessSimultaneous > 0; --inputsToProcessSimultaneous)
        {
            ExecuteCommandServer(_serverInputBuffer[0]);
            _serverInputBuffer.RemoveAt(0);
        }
    }
}
