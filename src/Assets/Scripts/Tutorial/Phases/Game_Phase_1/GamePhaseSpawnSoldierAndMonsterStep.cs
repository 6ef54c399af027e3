/*
 * Asks the server controller to spawn a Soldier for the local player and spawns a dummy monster
 * that is made invulnerable. It then resolves Success once the camera manager reports that its
 * cinematic state has completed.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Units;
using RSG;
using UnityEngine;

namespace Assets.Scripts.Tutorial.Phases.Game_Phase_1
{
    /// <summary>
    /// Spawns the player and the monster dummy players
    /// </summary>
    public class GamePhaseSpawnSoldierAndMonster : TutorialStepBehaviour
    {
        protected override IPromise<StepResult> OnStepEnter()
        {
            Promise<StepResult> promise = new Promise<StepResult>();
            PlayerControllerClient.Me.ServerController.SpawnUnit(new UnitEquippedItems(UnitType.Soldier));
            BaseUnit dummyMonster = global::Tutorial.TutorialUtil.SpawnDummyUnit(UnitType.DummyMonster);
            // The dummy cannot be hurt until a later step turns this flag off; those steps take
            // the first monster unit as their target.
            dummyMonster.Damageable.SetInvulnerability(true);
            MonoSingleton<CameraManager>.instance.WaitForCinematicStateToComplete().Done(() => promise.Resolve(StepResult.Success));
            
            return promise;
        }

        protected override void OnStepExitSuccess()
        {
        }

        protected override void OnStepExitFailed()
        {
        }

        protected override void OnStepUpdate()
        {
        }

        protected override void ClearEventsListeners()
        {
        }
    }
}
