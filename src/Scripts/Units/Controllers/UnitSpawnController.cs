/*
 * Locks a freshly spawned unit for a spawn period, both on the server and on the owning player's
 * client, and on the server shields army units once that period ends. The lock length is the
 * monster input lock time plus the army first-spawn delay. Each part is zero outside its own unit
 * family, and the spawn delay applies only to the first spawn in a round. The lock itself is a set
 * of temporal stat modifiers on the owner.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using UnityEngine.Networking;

namespace Assets.Scripts.Units.Controllers
{
    public class UnitSpawnController : BaseUnitController
    {
        protected override void OnFlaggedAsLocalPlayerUnit()
        {
            base.OnFlaggedAsLocalPlayerUnit();

            // This runs on the owning client, so the same lock is applied to the local copy of the
            // unit.
            HandleSpawnLock();
        }

        public float GetSpawnInputLockTime()
        {
            return Owner.Type.IsMonsterUnitType()
                ? MonoSingleton<GlobalConfigManager>.instance.MonsterSpawnInputLockTime
                : 0.0f;
        }

        protected override void OnStartServerWithPlayerControllerAssigned()
        {
            base.OnStartServerWithPlayerControllerAssigned();

            HandleSpawnLock();

            // Army spawn invulnerability
            if (Owner.Type.IsArmyUnitType() && MonoSingleton<GlobalConfigManager>.instance.ArmySpawnInvulnerabilityTime > 0)
            {
                // The shield starts when the lock ends. For a non-monster army unit with a 3 s
                // first-spawn delay, that is 0 + 3, so the shield is added after 3 s and lasts the
                // configured invulnerability time.
                float invulnerabilityDelay = GetSpawnInputLockTime() + GetSpawnDelay();
                PromiseUtils.WaitFor(invulnerabilityDelay).Done(() =>
                {
                    Owner.StatesHandler.AddUnitState(
                        UnitStateType.Shielded,
                        AbilityType.None,
                        0,
                        MonoSingleton<GlobalConfigManager>.instance.ArmySpawnInvulnerabilityTime);
                });
            }
        }

        private void HandleSpawnLock()
        {
            //Dont handle this in preview cause we are in a pseudo network state where we are the server in an empty game   
            if (GameManager.ClientState == ClientStateType.UnitPreview)
                return;

            float spawnDelay = this.GetSpawnDelay();
            float inputLockTime = this.GetSpawnInputLockTime() + spawnDelay;

            // When both parts are zero, for example an army unit after its first spawn, nothing is
            // added.
            if (inputLockTime.Equals(0.0f))
                return;

            // The input locks use the value 1 as a flag. Speed and DamageReceived are multipliers,
            // so the value 0 zeroes both for the same duration.
            Owner.TemporalStatModifiers.AddTemporalStatModifier(TemporalStatModifierType.AbilityInputLock, inputLockTime, 1.0f);
            Owner.TemporalStatModifiers.AddTemporalStatModifier(TemporalStatModifierType.MovementInputLock, inputLockTime, 1.0f);

            Owner.TemporalStatModifiers.AddTemporalStatModifier(TemporalStatModifierType.Speed, inputLockTime, 0.0f);
            Owner.TemporalStatModifiers.AddTemporalStatModifier(TemporalStatModifierType.DamageReceived, inputLockTime, 0.0f);
        }

        private float GetSpawnDelay()
        {
            if (!Owner.Type.IsArmyUnitType())
                return 0.0f;

            // A spawn counts as the first in the round if either the local owner's client
            // controller or, on the server, the server controller flags it. This lets the same
            // method serve both sides.
            bool isMyFirstSpawnInRound = Owner.PlayerController && Owner.PlayerController.isLocalPlayer &&
                                         Owner.PlayerController.ClientController.IsFirstSpawnInRound;
            bool isServerFirstSpawnInRound = WelrenexNetworkManager.IsServer &&
                Owner.PlayerController && Owner.PlayerController.ServerController && Owner.PlayerController.ServerController.IsFirstSpawnInRound;

            if (isMyFirstSpawnInRound || isServerFirstSpawnInRound)
                return MonoSingleton<GlobalConfigManager>.instance.ArmyUnitSpawnDelay;
            return 0.0f;
        }

        private void UNetVersion()
        {
        }

        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            bool result = default(bool);
            bool flag = base.OnSerialize(writer, forceAll);
            return result || flag;
        }

        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            base.OnDeserialize(reader, initialState);
        }
    }
}
