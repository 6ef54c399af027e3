namespace RalriVia.Core
{
    // A bot's current frame of mind (CheckMindset): strategizing bots act, reflecting bots hold back for a while.
    public enum MindsetState
    {
        Strategizing,
        Reflecting
    }
}
