/*
 * Server-run pause between phases, after which the game returns to Running. On entry the server
 * teleports living monsters to the active monster objective's target position and revives monsters
 * there. It then applies the monster health reward, destroys all units and spawns a new segment. A
 * promise resolves once both the destruction-animation delay and the segment spawn are done.
 * Leaving the state shows unit selection to army units, and clients hide the respawn UI on entry.
 */
using System.Collections;
using Assets.Scripts.Managers;
using Assets.Scripts.StateMachine.Base;
using Assets.Scripts.Types;
using RSG;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.StateMachine.States
{
    public class IntermissionState : BaseNetworkedGameState
    {
        public override GameStateType GameStateType => GameStateType.Intermission;

        [Server]
        protected override void OnServerExit()
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.StateMachine.States.IntermissionState::OnServerExit()' called on client");
                return;
            }

            UnitSelectionControllerServer.TryShowUnitSelectionToArmyUnits();
        }

        [Server]
        protected override void OnServerEnter()
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.StateMachine.States.IntermissionState::OnServerEnter()' called on client");
                return;
            }
            IntermissionPhasePromise().Done(delegate
            {
                // Compares against this object rather than the state type, so the transition
                // happens only if this intermission is still the current state.
                if (CobraStateMachine.Instance.CurrentGameState != this)
                {
                    return;
                }
                CobraStateMachine.Instance.SetGlobalState(GameStateType.Running, forceState: false);
            });
        }

        [Client]
        protected override void OnClientEnter()
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.StateMachine.States.IntermissionState::OnClientEnter()' called on server");
                return;
            }
            GameUIManager.instance.HideRespawn();
        }

        [Client]
        protected override void OnClientExit()
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.StateMachine.States.IntermissionState::OnClientExit()' called on server");
                return;
            }
        }

        [Server]
        private IPromise IntermissionPhasePromise()
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'RSG.IPromise Assets.Scripts.StateMachine.States.IntermissionState::IntermissionPhasePromise()' called on client");
                return null;
            }
            var intermissionStatePromise = new Promise();
            // Read before any monsters are moved, so teleport and revive both use the same target
            // position.
            var defensePointPosition = GameObjectiveManager.MonsterObjective.ActiveTarget.position;

            MonsterSpawnManager.Instance.TryTeleportAliveMonstersToDefensePoint(defensePointPosition);
            MonsterSpawnManager.Instance.TryReviveMonsters(defensePointPosition);
            MonsterSpawnManager.Instance.HandleMonsterHealthReward();
            // Runs after the monster steps, clearing all units before the new segment is spawned.
            UnitManager.DestroyAllUnits(true, true);

            StartCoroutine(CompleteIntermissionPhase(
                GlobalConfigManager.instance.DefensePointDestructionAnimationDelay,
                intermissionStatePromise));
            // Resolves only when both the timed delay and the segment spawn have finished, so the
            // slower of the two sets when Running starts.
            return Promise.All(new IPromise[]
            {
                intermissionStatePromise,
                NetworkedSegmentManager.Instance.SpawnSegmentServerPromise(string.Empty)
            });
        }

        [Server]
        private IEnumerator CompleteIntermissionPhase(float intermissionDuration, Promise promise)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Collections.IEnumerator Assets.Scripts.StateMachine.States.IntermissionState::CompleteIntermissionPhase(System.Single,RSG.Promise)' called on client");
                yield break;
            }
            // The destruction-animation delay is used as the length of this part of the
            // intermission.
            yield return new WaitForSeconds(intermissionDuration);
            promise.Resolve();
        }
    }
}
