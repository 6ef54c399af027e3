/*
 * Turns a server player controller on the same object into a bot. In Awake it binds itself to that
 * controller and subscribes to UnitSpawned. On each spawn, it gives the unit a behavior tree
 * loaded from Resources under "Behaviors/" plus the unit type name, for example "Behaviors/Mech",
 * and flags the unit as player-owned.
 */
using System;
using Assets.Scripts.Units;
using BehaviorDesigner.Runtime;
using UnityEngine;

namespace Assets.Scripts.Player.Controller
{
    public class BotController : MonoBehaviour
    {
        public PlayerControllerServer PlayerController { get; private set; }

        private void Awake()
        {
            PlayerController = GetComponent<PlayerControllerServer>();
            if (PlayerController == null)
            {
                Debug.LogErrorFormat("Bot controller with no player controller on {0}!", name);
                // Only this component is removed when no server controller is present.
                Destroy(this);
                return;
            }

            PlayerController.BindToBotController(this);
            PlayerController.UnitSpawned += OnUnitSpawned;
        }

        public void OnUnitSpawned(PlayerControllerServer player, BaseUnit baseUnit)
        {
            AddBehaviorTree(baseUnit, baseUnit.Type);
            baseUnit.FlagAsPlayerOwnedUnit();
        }

        public BotDescriptor BotAiType { get; private set; }

        /// <summary>
        /// Stores the arena on the player controller and binds this bot to it again.
        /// </summary>
        public void SetAi(int arena)
        {
            Debug.LogFormat("Setting bot {0} with arena {1}", PlayerController.PlayerName, arena);
            PlayerController.PlayerArena = arena;
            PlayerController.BindToBotController(this);
        }
        private void AddBehaviorTree(BaseUnit unit, UnitType type)
        {
            // The ConditionalCounter is added before the tree is loaded, so it stays on the unit
            // even when loading fails.
            unit.gameObject.AddComponent<ConditionalCounter>();
            var behavior = Resources.Load<ExternalBehaviorTree>("Behaviors/" + type);
            if (behavior == null)
            {
                // On failure the whole bot object is destroyed, not just the unit. Destroy is
                // deferred to the end of the frame, so the log still runs.
                Destroy(gameObject);
                Debug.LogErrorFormat("Failed to load behaviour tree for unit type {0}!", type);
                return;
            }
            var bhTree = unit.gameObject.AddComponent<BehaviorTree>();
            bhTree.ExternalBehavior = behavior;
            // The tree does not start on its own when enabled, and once started it restarts each
            // time it completes.
            bhTree.StartWhenEnabled = false;
            bhTree.RestartWhenComplete = true;
        }
    }
}
