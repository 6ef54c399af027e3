namespace Assets.Scripts.Networking.V2
{
    /// <summary>
    /// True on construction; the entity clears it after the first predicted execution.
    /// </summary>
    public abstract class BaseNetworkCommand
    {
        //Used to determine if the command was created to send to the server or simulated client-side
        public bool IsFirstExecution = true;
    }
}
