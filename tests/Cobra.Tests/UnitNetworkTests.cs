using System.Linq;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using Xunit;

namespace Cobra.Tests
{
    // Units in a round hosted as `-t Host` hosts it, their networked parts (the local and remote networked
    // units that UnitNetworkController spawns from the unit prefab) and the player's input from its joystick.
    public class UnitNetworkTests : LaunchTest
    {
        // The host's client hides an army unit as its client side starts and the server shows it again once a player
        // controls it, so the bots' soldiers stay in play. The server sends a unit's state to the players whose unit
        // sees it (its remote networked unit observed through their view area) and stops once it leaves their view.
        [Fact]
        public void ArmyBotShowsOnTheHostAndItsStateGoesToThePlayersWhoSeeIt()
        {
            StartHost();
            var mine = PlayAs(UnitType.Soldier);
            RunUntil(() => CobraStateMachine.Instance.GameState == GameStateType.Running, "the running round");
            var bot = ServerPlayerManager.AllBotPlayers.Select(p => p.Unit).Single(u => u != null && u.Type == UnitType.Soldier);
            EngineLoop.RunFrames(1);
            var state = bot.NetworkController.RemoteNetworkedUnit.GetComponent<NetworkIdentity>();
            var player = ServerPlayerManager.AllHumanPlayers.Single().connectionToClient;

            Assert.True(bot.gameObject.activeInHierarchy && bot.IsVisible);
            Assert.Contains(player, state.observers);

            bot.transform.position = mine.transform.position + new Vector3(80f, 0f, 0f);
            EngineLoop.RunFrames(2);
            Assert.DoesNotContain(player, state.observers);
        }

        // The player's movement joystick drives its unit: while the stick is pushed up, the client's input controller
        // (MobilePlayerInputController, read by the player's CobraPlayerEntity each fixed tick) gives north as the
        // movement angle and the unit walks north on the server (on a host the client's prediction is the server's
        // unit itself); released, the unit stands.
        [Fact]
        public void PushingTheMovementJoystickWalksThePlayersUnitUntilReleased()
        {
            StartHost();
            var unit = PlayAs(UnitType.Soldier);
            RunUntil(() => CobraStateMachine.Instance.GameState == GameStateType.Running, "the running round");
            var stick = MonoSingleton<ControlManager>.instance.MovementJoystick;
            var start = unit.transform.position;

            ((IBeginDragHandler)stick).OnBeginDrag(new PointerEventData(EventSystem.current) { position = (Vector2)stick.transform.position + Vector2.up });
            RunUntil(() => unit.transform.position.z > start.z + 0.5f, "the unit walking north");
            Assert.Equal(start.x, unit.transform.position.x, 3);
            Assert.Equal(0f, unit.transform.eulerAngles.y, 3);

            ((IEndDragHandler)stick).OnEndDrag(new PointerEventData(EventSystem.current));
            EngineLoop.RunFrames(1);
            var stopped = unit.transform.position;
            EngineLoop.RunFrames(5);
            Assert.Equal(stopped, unit.transform.position);
        }
    }
}
