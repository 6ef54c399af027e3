using Beebyte.Obfuscator;

namespace Assets.Scripts.Analytics.Events.Data
{
    // What happened to an in-app purchase, as the InApp_Purchase event reports it.
    [Skip]
    public enum InAppActionType
    {
        Open,
        Cancel,
        Approve,
        Fail
    }
}
