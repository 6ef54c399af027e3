using System.Linq;
using Assets.Scripts.Data;
using Assets.Scripts.Game.Objectives;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Types;
using StateMachine.Base;
using Types;
using UnityEngine;
using Xunit;

namespace Cobra.Tests
{
    // Jobs H46-H49: the round's objectives as the map's data sets them (District_13: the monsters destroy the city, the
    // army kills the monsters), the city's buildings spawned from the block's cells, capture points and the score they
    // give, in a host round.
    public class ObjectiveTests : LaunchTest
    {
        private static GameStateType State => CobraStateMachine.Instance.GameState;

        private void StartRunningRound()
        {
            StartHost();
            RunUntil(() => State == GameStateType.Running && UnitManager.MonsterUnits.Count == 2, "the monsters in the running round");
        }

        // Jobs H46 and H48: the segment's buildings fall (the player's command that kills them all), each adds its
        // destruction value to the city objective, both of its steps complete, the monsters win before the time is up
        // and the meta server hears it: the army's players get the stars the monsters did not take.
        [Fact]
        public void DestroyingTheCityCompletesTheMonstersObjectiveAndEndsTheRoundWithTheirWin()
        {
            RoundOverPlayerResult gains = null;
            RoundOverData? roundOver = null;
            PlayerControllerClient.ReceivedRoundOverResults += (result, mutationPoints) => gains = result;
            BaseRoundOverState.RoundOverClient += data => roundOver = data;
            StartRunningRound();
            var city = Assert.IsType<DestroyCityGameObjective>(GameObjectiveManager.MonsterObjective);
            Assert.IsType<KillAllMonstersGameObjective>(GameObjectiveManager.ArmyObjective);
            Assert.Equal(4, Object.FindObjectsOfType<Building>().Count(building => building.DestructionValueType == DestructionValueType.Normal));
            Assert.NotNull(Object.FindObjectOfType<DefensePoint>());

            PlayerControllerClient.Me.OwningProxy.CallCmdKillAllBuildings();
            RunUntil(() => gains != null, "the round over gains");

            Assert.Equal(UnitMetaType.Monster, GameObjectiveManager.LastSideWon);
            Assert.Equal(2, city.CurrentStep);
            Assert.True(RoundTimeManager.Instance.RemainingTimeSyncVar > 0);
            Assert.True(roundOver.Value.DidMonstersWin);
            Assert.False(roundOver.Value.DidMyTeamWin);
            Assert.Equal(1, gains.StarPoints);
        }
    }
}
