using Assets.Scripts.Abilities;
using Assets.Scripts.Utils;

namespace Utils
{
    public static class BotUtil
    {
        // How far a bot's target may be for the ability to reach it (0 without an ability).
        public static float GetBotAbilityRange(BaseAbility ability)
        {
            return ability == null ? 0f : AbilityUtil.GetAbilityRange(ability);
        }
    }
}
