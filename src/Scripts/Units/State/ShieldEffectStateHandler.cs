/*
 * Reacts to the Shielded and ShieldedBy unit states, with different work on the server and on
 * clients. On the server it adds a damage-received aura modifier whenever one of these states is
 * added. It removes that modifier only once neither state remains. On clients it toggles the
 * shield visual on the unit model and, for PersonalShield ShieldedBy states, adds or destroys
 * UnitConnectorEffect components keyed by the affecting unit's net id. Both paths check
 * IsUnitShielded before turning anything off, so overlapping shields keep the effect alive until
 * the last one goes.
 */
namespace Assets.Scripts.Units.State
{
    using System.Collections.Generic;
    using Assets.Scripts.Types;

    public class ShieldEffectStateHandler : BaseUnitEffectStateHandler
    {
        /// <summary>
        /// Value handed to the aura effect for DamageReceived, and the same value is passed on
        /// removal so the matching entry is taken off.
        /// </summary>
        private const float ShieldReceivingDamage = 0.3f;

        private readonly HashSet<UnitStateType> _handledTypes = new HashSet<UnitStateType> { UnitStateType.Shielded,
                                                                                             UnitStateType.ShieldedBy };

        public ShieldEffectStateHandler(BaseUnit owner) : base(owner)
        {
            // The death and visibility subscriptions only drive visuals, so a server-only instance
            // skips them.
            if (!owner.isClient)
            {
                return;
            }

            Owner.Damageable.Died += OnOwnerDied;
            owner.UnitVisibilityChanged += OwnerOnUnitVisibilityChanged;
        }

        private void OwnerOnUnitVisibilityChanged(BaseUnit baseUnit, bool b)
        {
            // Asks to hide the shield whenever visibility changes; HandleShieldVisibility still
            // keeps it shown if a shield state remains active.
            HandleShieldVisibility(false);
        }


        protected override HashSet<UnitStateType> HandledTypes => _handledTypes;

        protected override void OnUnitStateChangedClient(bool didAdd, UnitState state)
        {
            HandleShieldVisibility(didAdd);

            TryHandleShieldedByStateClient(didAdd, state);
        }

        private void TryHandleShieldedByStateClient(bool didAdd, UnitState state)
        {
            if (state.Type != UnitStateType.ShieldedBy)
            {
                return;
            }

            if (didAdd)
            {
                //Only Personal Shield is responsible for the state atm
                if (state.AffectingAbility != AbilityType.PersonalShield)
                {
                    return;
                }

                // One connector component is added per ShieldedBy state, so two shielding units
                // give two connectors on the owner.
                var connectorEffect = Owner.gameObject.AddComponent<UnitConnectorEffect>();
                connectorEffect.Setup(state.AffectingUnitId);
            }
            else
            {
                // Removal matches only on the affecting unit id, not the ability, and destroys the
                // first matching connector. That removes one connector per removed state even when
                // duplicates exist.
                var connectorEffects = Owner.gameObject.GetComponents<UnitConnectorEffect>();
                foreach (var connectorEffect in connectorEffects)
                {
                    if (connectorEffect.TargetNetId == state.AffectingUnitId)
                    {
                        UnityEngine.Object.Destroy(connectorEffect);
                        break;
                    }
                }
            }
        }

        private void OnOwnerDied(Damageable damageable)
        {
            if (Owner.VisualController.BaseUnitModel != null)
            {
                // Passes true as the second argument, whereas HandleShieldVisibility passes false.
                Owner.VisualController.BaseUnitModel.SetShieldVisual(false, true);
            }
        }

        private void HandleShieldVisibility(bool didAdd)
        {
            // When UnitStatesHandler raises a removal, the state is already out of its list. The
            // check therefore sees only the shields that are still active. If one remains, the
            // visual and IsStateActive stay on.
            if (!didAdd && IsUnitShielded())
            {
                return;
            }

            IsStateActive = didAdd;
            //Show Shield VFX
            if (Owner.VisualController.BaseUnitModel != null)
            {
                Owner.VisualController.BaseUnitModel.SetShieldVisual(didAdd, false);
            }
        }

        protected override void OnUnitStateChangedServer(bool didAdd, UnitState state)
        {
            if (didAdd)
            {
                IsStateActive = true;
                Owner.TemporalStatModifiers.AddAuraEffect(TemporalStatModifierType.DamageReceived, ShieldReceivingDamage);
            }
            else
            {
                TryRemoveShieldEffectServer();
            }
        }

        private void TryRemoveShieldEffectServer()
        {
            // Same rule as on the client: with two shields active, removing one leaves the aura in
            // place, and only the removal that leaves none active takes it off.
            if (IsUnitShielded())
            {
                return;
            }

            IsStateActive = false;
            Owner.TemporalStatModifiers.RemoveAuraEffect(TemporalStatModifierType.DamageReceived, ShieldReceivingDamage);
        }

        private bool IsUnitShielded()
        {
            return Owner.StatesHandler.GetActiveUnitStatesCount(UnitStateType.Shielded) > 0 ||
                   Owner.StatesHandler.GetActiveUnitStatesCount(UnitStateType.ShieldedBy) > 0;
        }
    }
}
