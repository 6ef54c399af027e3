/*
 * Relays gameplay events caused by a unit to subscribers and raises them only on the server:
 * stuns, freezes, buffs, absorbed, inflicted and buffed damage, destruction and capture-point
 * progress. Each Register method first returns with a warning when no server is running. It then
 * applies its own filter and raises the matching event. Most Register methods also require
 * isServer and drop zero or negative amounts. OnDestroy resets most of the events to null.
 */
using System;
using Assets.Scripts.Abilities;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Units.Controllers
{
    public class UnitGameEventHandler : BaseUnitController
    {
        /// <summary>
        /// This is the shared signature of StunnedEnemy and BuffedAlly. Duration is the stun or
        /// buff length, and these events are raised only for values above zero.
        /// </summary>
        public delegate void DurationDelegate(BaseUnit target, BaseAbility baseaAbility, float duration);
        public event DurationDelegate StunnedEnemy;
        public event DurationDelegate BuffedAlly;
        /// <summary>
        /// Here freezeTime comes before freezeAmount, the reverse of RegisterFrozeEnemy's parameter
        /// order.
        /// </summary>
        public delegate void FrozeEnemyDelegate(BaseUnit target, BaseAbility baseAbility, float freezeTime, float freezeAmount);
        public event FrozeEnemyDelegate FrozeEnemy;
        /// <summary>
        /// When raised by RegisterCapturePointEvent, affectingUnit is always this handler's Owner.
        /// </summary>
        public delegate void CapturePointDelegate(BaseUnit affectingUnit, bool isCapturing, float duration);
        public event CapturePointDelegate CapturePointEffected;
        /// <summary>
        /// RegisterBuffedDamage raises this event with a null unit argument.
        /// </summary>
        public event Action<BaseAbility, float, BaseUnit> BuffedDamageInflicted;
        public event Action<BaseAbility, Damageable> DestructionCaused;
        public event Action<BaseAbility, float, BaseUnit> DamageAbsorbed;
        public event Action<BaseAbility, float, Damageable, BaseUnit> DamageInflicted;
        public event Action<BaseUnit, bool> BuffedOther;

        /// <summary>
        /// Clearing these fields stops the destroyed unit from holding its listeners.
        /// BuffedDamageInflicted is not among the cleared events.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            CapturePointEffected = null;
            FrozeEnemy = null;
            StunnedEnemy = null;
            BuffedAlly = null;
            DamageInflicted = null;
            DamageAbsorbed = null;
            DestructionCaused = null;
            BuffedOther = null;
        }

        [Server]
        public void RegisterBuffActivated(BaseUnit buffedUnit, bool activated)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.Units.Controllers.UnitGameEventHandler::RegisterBuffActivated(BaseUnit,System.Boolean)' called on client");
                return;
            }

            // Two checks are needed here: NetworkServer.active says a server is running, and
            // isServer says this object is server-side. Having no subscribers also ends the call
            // before SafeInvoke.
            if (!isServer || BuffedOther == null)
            {
                return;
            }

            BuffedOther.SafeInvoke(buffedUnit, activated, true);
        }

        [Server]
        public void RegisterStunnedEnemy(BaseUnit target, BaseAbility ability, float stunTime)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.Units.Controllers.UnitGameEventHandler::RegisterStunnedEnemy(BaseUnit,Assets.Scripts.Abilities.BaseAbility,System.Single)' called on client");
                return;
            }

            // For example, a stun of 0 seconds returns here without raising anything, while 1.5
            // reaches subscribers as (target, ability, 1.5). The null check keeps the direct
            // delegate call from throwing when nobody is subscribed.
            if (!isServer || StunnedEnemy == null || stunTime <= 0)
            {
                return;
            }

            StunnedEnemy(target, ability, stunTime);
        }

        [Server]
        public void RegisterBuffedAlly(BaseUnit target, BaseAbility ability, float buffTime)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.Units.Controllers.UnitGameEventHandler::RegisterBuffedAlly(BaseUnit,Assets.Scripts.Abilities.BaseAbility,System.Single)' called on client");
                return;
            }

            // Same pattern as the stun filter: a buffTime of zero or less, or no subscriber, ends
            // the call.
            if (!isServer || BuffedAlly == null || buffTime <= 0)
            {
                return;
            }

            BuffedAlly(target, ability, buffTime);
        }

        [Server]
        public void RegisterBuffedDamage(BaseAbility ability, float damage)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.Units.Controllers.UnitGameEventHandler::RegisterBuffedDamage(Assets.Scripts.Abilities.BaseAbility,System.Single)' called on client");
                return;
            }

            // This method only filters out non-positive amounts. It does not consult isServer, and
            // it passes null as the unit argument.
            if (damage <= 0)
            {
                return;
            }

            BuffedDamageInflicted.SafeInvoke(ability, damage, null, true);
        }

        [Server]
        public void RegisterDamageAbsorbed(BaseAbility ability, float damageAbsorbedAmount, BaseUnit targetBaseUnit)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.Units.Controllers.UnitGameEventHandler::RegisterDamageAbsorbed(Assets.Scripts.Abilities.BaseAbility,System.Single,BaseUnit)' called on client");
                return;
            }

            // A positive absorbed amount is required, so a hit fully passed through with 0
            // absorbed raises nothing.
            if (!isServer || DamageAbsorbed == null || damageAbsorbedAmount <= 0)
            {
                return;
            }

            DamageAbsorbed(ability, damageAbsorbedAmount, targetBaseUnit);
        }

        [Server]
        public void RegisterFrozeEnemy(BaseUnit target, BaseAbility ability, float freezeAmount, float freezeTime)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.Units.Controllers.UnitGameEventHandler::RegisterFrozeEnemy(BaseUnit,Assets.Scripts.Abilities.BaseAbility,System.Single,System.Single)' called on client");
                return;
            }

            // Only freezeTime is checked, so a freeze with zero amount but positive time still
            // raises the event.
            if (!isServer || FrozeEnemy == null || freezeTime <= 0)
            {
                return;
            }

            // The arguments are reordered to match FrozeEnemyDelegate: time first, then amount.
            FrozeEnemy(target, ability, freezeTime, freezeAmount);
        }

        [Server]
        public void RegisterCapturePointEvent(float duration, bool isCapturing)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.Units.Controllers.UnitGameEventHandler::RegisterCapturePointEvent(System.Single,System.Boolean)' called on client");
                return;
            }

            // A duration of zero or less is dropped, whichever way isCapturing points.
            if (!isServer || CapturePointEffected == null || duration <= 0)
            {
                return;
            }

            // The affecting unit is this handler's Owner rather than a parameter.
            CapturePointEffected(Owner, isCapturing, duration);
        }

        [Server]
        public void RegisterDamageCausedByUnit(BaseAbility ability, float actualDamage, Damageable target, BaseUnit damager)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.Units.Controllers.UnitGameEventHandler::RegisterDamageCausedByUnit(Assets.Scripts.Abilities.BaseAbility,System.Single,Damageable,BaseUnit)' called on client");
                return;
            }

            if (!isServer)
            {
                return;
            }

            // There is no amount filter here, so zero actualDamage still reaches subscribers.
            DamageInflicted.SafeInvoke(ability, actualDamage, target, damager, true);
        }

        [Server]
        public void RegisterDestructionCausedByUnit(BaseAbility ability, Damageable target)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.Units.Controllers.UnitGameEventHandler::RegisterDestructionCausedByUnit(Assets.Scripts.Abilities.BaseAbility,Damageable)' called on client");
                return;
            }

            if (!isServer)
            {
                return;
            }

            // Like damage, destruction is raised whenever the object is server-side, with no
            // further filter.
            DestructionCaused.SafeInvoke(ability, target, true);
        }
    }
}
