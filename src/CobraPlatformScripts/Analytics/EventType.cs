using Beebyte.Obfuscator;

namespace Analytics
{
    // Who sent an analytics event: the client in its session (the default), the client's preloader before any
    // session, or the game server. Written into every Cobra event's EventType.
    [Skip]
    public enum EventType
    {
        ClientCobraEvent,
        ClientPreloaderCobraEvent,
        GameServer
    }
}
