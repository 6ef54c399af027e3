namespace MideRel.Logs
{
    // An object that writes its own log lines through a logger given to it.
    public interface IJellyLoggable
    {
        IJellyLogger InternalLogger { get; set; }
    }
}
