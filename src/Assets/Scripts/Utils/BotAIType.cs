namespace Assets.Scripts.Utils
{
    // A bot personality: each names a BotDescriptor asset under Resources/BotAITypes (AiTools.GetBotDescriptor).
    // No caller names one: the values come from the GameDirector's serialized settings.
    public enum BotAIType
    {
    }
}
