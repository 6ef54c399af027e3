using Assets.Scripts.Types;

namespace Assets.Scripts.Utils
{
    public static class TemporalStatModifierTypeExtensions
    {
        // Damage and health modifiers are only calculated on the server; the ones that change movement, rotation and
        // input (including Freeze, which slows movement) are part of the client's predicted state.
        public static bool IsServerSideTemporalStatModifier(this TemporalStatModifierType statModifierType)
        {
            return statModifierType == TemporalStatModifierType.DamageDone ||
                   statModifierType == TemporalStatModifierType.DamageReceived ||
                   statModifierType == TemporalStatModifierType.HealthRegeneration;
        }
    }
}
