/*
 * Chooses the hit effect for a building by its destruction value type. Normal and Large play the
 * generic building hit, and Hero buildings play a hero hit. On a hero building's first hit at or
 * below half life, a half-life effect plays instead and the intact model is swapped for the
 * wrecked one. The DidPlayHalfWayHitAnimation flag makes that swap happen at most once.
 */
using UnityEngine;

namespace Assets.Scripts.World
{
    public class HeroBuilding : Building
    {
        /// <summary>
        /// Life ratio threshold for the wrecked stage. The comparison is inclusive, so exactly half
        /// life counts.
        /// </summary>
        private const float HALFE_LIFE_VALUE = 0.5f;

        [SerializeField]
        private GameObject _buildngModel;

        [SerializeField]
        private GameObject _buildngModelWrecked;

        protected override void GetHitEffect()
        {
            // Any other type matches no case, so no effect plays and HitEffect is left untouched.
            switch (DestructionValueType)
            {
                case global::Types.DestructionValueType.Normal:
                case global::Types.DestructionValueType.Large:
                    HitEffect = EffectManager.Instance.InstantiateAndPlayEffect(EffectType.BuildingHit, this.BuildingsDestructionPosition);
                    break;
                case global::Types.DestructionValueType.Hero:
                    PlayHeroBuildingHitAnimation();
                    break;
            }
        }

        private void PlayHeroBuildingHitAnimation()
        {
             // Example: hits at life 0.7 and 0.6 play the hero hit. The first hit at 0.5 or lower
             // plays the half-life effect and wrecks the model, and later hits play the hero hit
             // again.
             if(this.Damageable.LifeRatio <= HALFE_LIFE_VALUE)
            {
                if (DidPlayHalfWayHitAnimation)
                {
                    HitEffect = EffectManager.Instance.InstantiateAndPlayEffect(EffectType.HeroBuilidingHit, this.BuildingsDestructionPosition);
                }
                else
                {
                    PlayHeroBuildingHitHalfLifeAnimation();
                }
            }
            else
            {
                HitEffect = EffectManager.Instance.InstantiateAndPlayEffect(EffectType.HeroBuilidingHit, this.BuildingsDestructionPosition);
            }
        }

        private void PlayHeroBuildingHitHalfLifeAnimation()
        {
            // The flag is set first, so every later hit takes the plain hero-hit branch.
            DidPlayHalfWayHitAnimation = true;
            HitEffect = EffectManager.Instance.InstantiateAndPlayEffect(EffectType.HeroBuilidingHalfLifeHit, this.BuildingsDestructionPosition);
            SetWreckedBuilingModel();
        }

        private void SetWreckedBuilingModel()
        {
            _buildngModel.SetActive(false);
            _buildngModelWrecked.SetActive(true);
        }

    }
}
