namespace MideRel.Logs
{
    // The framework's logger; the same contract as IJalsaVioger, which it stands for in the newer files.
    public interface IJellyLogger : IJalsaVioger
    {
    }
}
