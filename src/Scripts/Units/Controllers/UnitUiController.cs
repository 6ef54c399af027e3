/*
 * On clients, builds a screen-space canvas for a unit with a health bar and, when the owner has a
 * player name, a name label, both following the unit. The colors follow the unit's relation to the
 * local player: own unit, squad mate, or other monster or army unit. The canvas is created once
 * the local player controller is assigned, and the affiliation colors are set after it. It is
 * destroyed when the unit dies or the component is destroyed.
 */
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Types;
using Assets.Scripts.UI;
using Assets.Scripts.Utils;
using Beebyte.Obfuscator;
using CobraNewtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Units.Controllers
{
    [JsonObjectAttribute]
    public class UnitUiController : BaseUnitController, IHasUiElements
    {
        /// <summary>
        /// This is the prefix of a Resources path; with the key it forms "UI/MonsterUnitCanvas" or
        /// "UI/ArmyUnitCanvas".
        /// </summary>
        private const string UnitCanvasPrefabPath = "UI/";

        /// <summary>
        /// Vertical screen offset for the canvas, limited to -500..500, set in the inspector or
        /// through JSON and read through UiOffset.
        /// </summary>
        [Tooltip("The screen space offset that should be applied to this unit's unit canvas")]
        [SerializeField]
        [Range(-500, 500)]
        [JsonProperty]
        private float _uiYOffeset;

        public UnitCanvas UnitCanvas { get; private set; }
        public NameCanvas NameCanvas { get; private set; }

        public Vector3 UiOffset { get { return new Vector3(0, _uiYOffeset, 0); } }
        public Transform FollowPivotedTarget { get { return transform; } }

        public override void OnStartClient()
        {
            base.OnStartClient();

            // The handler is subscribed before the canvas may exist; DestroyUnitCanvas handles a
            // missing canvas.
            Owner.Damageable.Died += OnOwnerDied;
        }

        protected override void OnStartClientWithLocalPlayerControllerAssigned()
        {
            base.OnStartClientWithLocalPlayerControllerAssigned();

            // The canvas is built first because the affiliation coloring needs its health bar and
            // name canvas.
            SetupUnitCanvas();
            SetupUnitAffiliation();
        }

        private void TrySetArmyHealthBarColors(Color lightColor, Color darkColor, Color? criticalHealthColor = null)
        {
            // Only army units whose health bar has been created are recolored.
            if (!Owner.Type.IsArmyUnitType() || Owner.UiController.UnitCanvas == null ||
                Owner.UiController.UnitCanvas.HealthBar == null)
            {
                return;
            }
            UnitCanvas.HealthBar.SetupColors(lightColor, darkColor, criticalHealthColor);
        }

        /// <summary>
        /// Setup a client's unit depending on his affiliation to the current owner.
        /// </summary>
        [Client]
        public void SetupUnitAffiliation()
        {
            // This is a runtime guard for the Client attribute: with no active client it logs a
            // warning and does nothing.
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.Units.Controllers.UnitUiController::SetupUnitAffiliation()' called on server");
                return;
            }
            Color color;
            if (Owner.IsMine)
            {
                color = MonoSingleton<UnitVisualsManager>.instance.LocalPlayerColorLight;
                TrySetArmyHealthBarColors(MonoSingleton<UnitVisualsManager>.instance.LocalPlayerColorLight,
                    MonoSingleton<UnitVisualsManager>.instance.LocalPlayerColorDark,
                    MonoSingleton<UnitVisualsManager>.instance.LocalPlayerCriticalStateColor);
            }
            else
            {
                InSessionFriendType? friendStatus = Owner.SocialController.FriendStatusToLocalPlayer;
                // Squad mates get the squad color; other friend types and strangers use the
                // monster or army light color.
                if (friendStatus.HasValue && friendStatus.Value == InSessionFriendType.SquadMate)
                {
                    color = MonoSingleton<UnitVisualsManager>.instance.SquadColor;
                }
                else
                {
                    color = Owner.Type.IsMonsterUnitType() ? MonoSingleton<UnitVisualsManager>.instance.MonsterColorLight : MonoSingleton<UnitVisualsManager>.instance.ArmyColorLight;
                }
                // Army units of other players keep the army dark color whatever their light color
                // is.
                TrySetArmyHealthBarColors(color, MonoSingleton<UnitVisualsManager>.instance.ArmyColorDark);
            }
            if (NameCanvas != null)
            {
                // The name label takes the same light color as the bar.
                NameCanvas.SetColor(color);
            }
        }

        private void OnOwnerDied(Damageable damageable)
        {
            DestroyUnitCanvas();
        }

        protected override void OnFlaggedAsLocalPlayerUnit()
        {
            base.OnFlaggedAsLocalPlayerUnit();

            SetHealthBar();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            DestroyUnitCanvas();
        }

        public void SetVisible(bool isVisible)
        {
            if (UnitCanvas != null)
                UnitCanvas.SetVisibility(isVisible);
            Owner.Damageable.SetVisibility(isVisible);
        }

        [Client]
        private void SetupUnitCanvas()
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.Units.Controllers.UnitUiController::SetupUnitCanvas()' called on server");
                return;
            }
            // Minions keep a null UnitCanvas, and the other methods check for that.
            if (Owner.Type.IsMinionUnitType()) return; // Don't create a canvans for minions

            var unitCanvasPrefabKey = Owner.Type.IsMonsterUnitType() ? "MonsterUnitCanvas" : "ArmyUnitCanvas";
            string unitCanvasPrefabPath = string.Format("{0}{1}", UnitCanvasPrefabPath,
                unitCanvasPrefabKey);

            UnitCanvas unitCanvasPrefab = Resources.Load<UnitCanvas>(unitCanvasPrefabPath);

            UnitCanvas = Instantiate(unitCanvasPrefab);
            UnitCanvas.transform.SetParent(MonoSingleton<GameUIManager>.instance.UnitCanvasContainer, false);

            bool setFollowTargetToRoot = Owner.Type == UnitType.Artillery;
            // Other players' artillery follows the Damageable transform; every other unit,
            // including your own artillery, follows the model container.
            var followTarget = setFollowTargetToRoot && !Owner.IsMine ? Owner.Damageable.transform : Owner.VisualController.ModelContainer;
            UnitCanvas.SetFollowTarget(followTarget, Owner, UiOffset);

            if (Owner.Type.IsMonsterUnitType())
            {
                // Monster canvases are shown right away; others keep whatever visibility the
                // prefab has until SetVisible is called.
                UnitCanvas.SetVisibility(true);
            }

            SetHealthBar();

            if (!string.IsNullOrEmpty(Owner.PlayerName))
            {
                NameCanvas = UnitCanvas.NameCanvas;
                // The second argument is true only for the local player's own artillery.
                NameCanvas.Setup(Owner.PlayerName, setFollowTargetToRoot && Owner.IsMine, 0.0f);
            }
        }

        public void SetHealthBar()
        {
            // This can run before the canvas exists, for example from the friend status update. In
            // that case it returns, and SetupUnitCanvas calls it again once the canvas is made.
            if (!WelrenexNetworkManager.IsClient || UnitCanvas == null || UnitCanvas.HealthBar == null)
                return;

            // The bar is shown and bound to the unit's Damageable for monsters, your own unit,
            // tutorial units, units with a known friend status, or while the local player is
            // choosing a monster. Otherwise it is hidden and left unbound.
            if (Owner.Type.IsMonsterUnitType() || Owner.IsMine ||
                Owner.Type.IsTutorialUnitType() ||
                Owner.SocialController.FriendStatusToLocalPlayer != null ||
                PlayerControllerClient.Me && PlayerControllerClient.Me.UnitSelectionControllerClient.IsMonsterSelection)
            {
                UnitCanvas.HealthBar.SetShouldShowHealthBar(true);
                Owner.Damageable.SetHealthBar(UnitCanvas.HealthBar);
            }
            else
            {
                UnitCanvas.HealthBar.SetShouldShowHealthBar(false);
            }
        }

        private void DestroyUnitCanvas()
        {
            // This runs on death and again on destroy. Unity's null check also treats a canvas
            // that is already destroyed as null.
            if (UnitCanvas != null && UnitCanvas.gameObject != null)
                Destroy(UnitCanvas.gameObject);
        }

        private void UNetVersion()
        {
        }

        /// <summary>
        /// Adds no synchronized state of its own and reports only whether the base controller wrote
        /// anything.
        /// </summary>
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
