using System.Collections.Generic;
using Assets.Scripts.Abilities;
using Assets.Scripts.Server;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Analytics.Events.Data
{
    // What a human player's unit did in the round while it lived, kept on the server for the analytics events sent
    // when it dies, its player leaves or the round ends: its score (in all and per ability slot) and the coins and
    // gems its player earned since it spawned.
    [Skip]
    public abstract class BaseUnitRoundData
    {
        private readonly Dictionary<int, float> _scoreByAbilityIndex = new Dictionary<int, float>();
        private readonly Reward _totalRewards;
        private readonly float _startingCoins;
        private readonly float _startingGems;
        private float _unitScore;

        protected BaseUnitRoundData(BaseUnit unit, Reward totalRewards)
        {
            Unit = unit;
            _totalRewards = totalRewards;
            if (totalRewards != null)
            {
                _startingCoins = totalRewards.SoftCurrency;
                _startingGems = totalRewards.HardCurrency;
            }
            unit.ScoreIncrease += OnScoreIncrease;
        }

        protected BaseUnit Unit { get; private set; }

        public int UnitScore
        {
            get { return (int)_unitScore; }
        }

        public int CoinsEarned
        {
            get { return _totalRewards == null ? 0 : (int)(_totalRewards.SoftCurrency - _startingCoins); }
        }

        public int GemsEarned
        {
            get { return _totalRewards == null ? 0 : (int)(_totalRewards.HardCurrency - _startingGems); }
        }

        public int GetScoreGainedWithAbility(int abilityIndex)
        {
            return (int)GetValue(_scoreByAbilityIndex, abilityIndex);
        }

        // The ability's slot on the unit (a part of a composite ability counts for the ability that owns it); -1 for
        // none, e.g. a bonus or a monster's step.
        protected int GetAbilityIndex(BaseAbility ability)
        {
            if (ability == null || Unit == null || Unit.Abilities == null)
            {
                return -1;
            }

            var abilities = Unit.Abilities.Abilities;
            var index = abilities.IndexOf(ability);
            return index >= 0 || ability.OwningAbility == null ? index : abilities.IndexOf(ability.OwningAbility);
        }

        protected static void AddValue(Dictionary<int, float> values, int key, float amount)
        {
            values[key] = GetValue(values, key) + amount;
        }

        protected static float GetValue(Dictionary<int, float> values, int key)
        {
            float value;
            return values.TryGetValue(key, out value) ? value : 0f;
        }

        private void OnScoreIncrease(BaseAbility ability, float score, BaseUnit unit)
        {
            _unitScore += score;
            AddValue(_scoreByAbilityIndex, GetAbilityIndex(ability), score);
        }
    }
}
