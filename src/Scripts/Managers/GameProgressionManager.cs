/*
 * Tracks, on the server, how many portals are destroyed during a running round and turns that
 * count into a respawn time reduction. When the game state becomes Running, it resets the count,
 * subscribes to each available portal's death and derives a per-portal deduction from the
 * configured respawn time.
 */
namespace Assets.Scripts.Managers
{
    using Assets.Scripts.StateMachine;
    using Assets.Scripts.Types;
    using UnityEngine.Networking;

    public class GameProgressionManager : NetworkBehaviour
    {
        public static GameProgressionManager Instance { get; private set; }

        private int _respawnTimeDeductionPerObjective;
        private int _destroyedObjectives;
        /// <summary>
        /// Uses integer arithmetic: with a respawn time of 30 and 4 portals, each destroyed portal
        /// cuts 6, so two destroyed portals give 12.
        /// </summary>
        public int RespawnTimeDeduction => _respawnTimeDeductionPerObjective * _destroyedObjectives;


        private void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Destroy(this);
                return;
            }

            Instance = this;
        }

        public override void OnStartClient()
        {
            base.OnStartClient();
            if (!isServer)
            {
                // Clients that are not also the server drop this component, so the count lives
                // only where isServer is true.
                Destroy(this);
                return;
            }
        }

        public override void OnStartServer()
        {
            base.OnStartServer();
            CobraStateMachine.GameStateChanged += OnGameStateChanged;
        }

        private void OnDestroy()
        {
            CobraStateMachine.GameStateChanged -= OnGameStateChanged;
        }

        private void OnGameStateChanged(GameStateType gameStateType)
        {
            if (gameStateType != GameStateType.Running)
            {
                return;
            }

            FindAllMiniObjectives();
        }

        private void FindAllMiniObjectives()
        {
            _destroyedObjectives = 0;
            foreach (var portal in PortalsManager.Instance.AvailablePortals)
            {
                portal.Building.Damageable.Died += OnPortalDestroyed;
            }

            // The +1 keeps the divisor above zero when there are no portals, and keeps the full
            // deduction below the respawn time even when every portal is destroyed.
            _respawnTimeDeductionPerObjective = MonoSingleton<GlobalConfigManager>.instance.PlayerRespawnTime / (PortalsManager.Instance.AvailablePortals.Count + 1);
        }

        private void OnPortalDestroyed(Damageable damageable)
        {
            _destroyedObjectives++;
        }
    }
}
