using System.Collections.Generic;
using Assets.Scripts.Abilities;
using Assets.Scripts.Server;
using Assets.Scripts.Types;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Analytics.Events.Data
{
    // An army unit's round: the damage it dealt per ability slot, and who killed it with what (or that it killed
    // itself).
    [Skip]
    public class ArmyUnitRoundData : BaseUnitRoundData
    {
        private readonly Dictionary<int, float> _damageByAbilityIndex = new Dictionary<int, float>();

        public ArmyUnitRoundData(BaseUnit unit, Reward totalRewards) : base(unit, totalRewards)
        {
            unit.EventHandler.DamageInflicted += OnDamageInflicted;
            unit.Damageable.KilledByUnit += OnKilledByUnit;
        }

        public BaseUnit KillerBaseUnit { get; private set; }

        public AbilityType KillingAbilityType { get; private set; }

        public bool DidSuicide
        {
            get { return Unit != null && Unit.Damageable != null && Unit.Damageable.DidSuicide; }
        }

        public int GetDamageDoneWithAbility(int abilityIndex)
        {
            return (int)GetValue(_damageByAbilityIndex, abilityIndex);
        }

        private void OnDamageInflicted(BaseAbility ability, float damage, Damageable damageable, BaseUnit damager)
        {
            AddValue(_damageByAbilityIndex, GetAbilityIndex(ability), damage);
        }

        private void OnKilledByUnit(AbilityType abilityType, BaseUnit killerUnit)
        {
            KillingAbilityType = abilityType;
            KillerBaseUnit = killerUnit;
        }
    }
}
