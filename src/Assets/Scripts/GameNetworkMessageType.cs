namespace Assets.Scripts.Networking
{
    /// <summary>
    /// The game's own UNet message ids. User messages start after UNet's MsgType.Highest (47). Some callers send
    /// these ids as plain numbers (49, 54, 56, 57, 58, 59, 61); NetworkMessageType (Assets.Scripts.Messages) takes
    /// the free ids in between, so every id stays unique on a connection.
    /// A reconnecting client unregisters the handlers of every value here (PlayerControllerClient.TargetReconnecting).
    /// </summary>
    public enum GameNetworkMessageType : short
    {
        PlayerInput = 48,
        UnitSpawned = 49,
        DamageInflicted = 50,
        ScoreGain = 51,
        LeaveForSquad = 52,
        WorldState = 54,
        HandshakeBegin = 56,
        ClientControllerCreated = 57,
        FriendStatusChanged = 58,
        SquadMemberUnitEvent = 59,
        ForceDisconnect = 61
    }
}
