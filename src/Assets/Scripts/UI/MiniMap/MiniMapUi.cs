/*
 * Draws a minimap for the active segment on a client and keeps one UI indicator per tracked
 * building, unit, area or objective inside a shared container. Segment spawn and reconnect events
 * call InitializeMap. It destroys the previous segment's non-unit indicators, recomputes the world
 * rectangle and pixel size, then creates each indicator kind with that size and rectangle. Unit
 * indicators are created lazily from visibility events, outlive segment changes and are only
 * rescaled. Each list drops an indicator when it reports Destroyed. A disconnect runs Cleanup,
 * which wipes everything and hides the map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Abilities;
using Assets.Scripts.Bonus;
using Assets.Scripts.Managers;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;
using Assets.Scripts.World;
using Types;
using UnityEngine;
using UnityEngine.UI;
using UI.MiniMap;

namespace Assets.Scripts.UI.MiniMap
{
    public class MiniMapUi : MonoBehaviour
    {
        private const string SEGMENT_MAP_SPRITE_PATH = "UI/MiniMap/Maps/{0}";
        /// <summary>
        /// Bounds for the pixels-per-world-unit scale computed in UpdateSegmentRect, so very
        /// shallow or very deep segments don't give an oversized or undersized map.
        /// </summary>
        private const float MAX_MINI_MAP_ALLOWED_RATIO = 3f;
        private const float MIN_MINI_MAP_ALLOWED_RATIO = 1f;

        [SerializeField]
        private CanvasGroup _canvasGroup;

        /// <summary>
        /// Target pixel height; the real height is the segment depth times the clamped ratio, so it
        /// can differ from this value.
        /// </summary>
        [Tooltip("Height of the minimap in pixels")]
        [SerializeField]
        private int _miniMapHeight = 300;

        [Tooltip("The container holding all of the unit indicators")]
        [SerializeField]
        private RectTransform _unitIndicatorsContainer;

        [Tooltip("The target image to which we load the segment map image")]
        [SerializeField]
        private Image _segmentMapImage;

        /// <summary>
        /// Unit indicators are not removed on segment change, only rescaled by
        /// UpdateUnitIndicatorsOfSegmentChange, and are cleared only in Cleanup.
        /// </summary>
        private readonly List<MiniMapUnitIndicator> _miniMapUnitIndicators = new List<MiniMapUnitIndicator>();

        private readonly List<MiniMapBuildingIndicator> _miniMapBuildingIndicators =
            new List<MiniMapBuildingIndicator>();

        private readonly List<MiniMapSpawnAreaIndicator> _miniMapSpawnAreaIndicators =
            new List<MiniMapSpawnAreaIndicator>();

        private readonly List<MiniMapCapturePointIndicator> _miniMapCapturePointIndicators =
            new List<MiniMapCapturePointIndicator>();

        private readonly List<MiniMapBlockerIndicator> _miniMapBlockerIndicators =
            new List<MiniMapBlockerIndicator>();

        /// <summary>
        /// Keyed by objective point so OnObjectivePointReached can find the indicator to destroy;
        /// Dictionary.Add throws if the same point is added twice before a clear.
        /// </summary>
        private readonly Dictionary<ObjectivePoint, MiniMapObjectiveIndicator> _mapObjectiveIndicators =
            new Dictionary<ObjectivePoint, MiniMapObjectiveIndicator>();

        /// <summary>
        /// Pixel size of the map image and indicator container, written only by UpdateSegmentRect
        /// and passed to every indicator's Setup.
        /// </summary>
        protected Vector2 MiniMapSize;
        /// <summary>
        /// World rectangle of the active segment from the first block's left edge to the last
        /// block's right edge, centered on zero across the segment depth.
        /// </summary>
        private Rect _activeSegmentRect;

        private void Awake()
        {
            // Subscribed in Awake rather than Start so a server that isn't a client can destroy
            // this object before the client-side events in Start are hooked up.
            WelrenexNetworkManager.Instance.ServerStarted += OnServerStarted;
        }

        private void Start()
        {
            UnitManager.UnitVisibilityChanged += OnUnitVisibilityChanged;
            NetworkedSegmentManager.PostSegmentSpawnClient += OnPostSegmentSpawnClient;
            NetworkedSegmentManager.PostSegmentSpawnServer += OnPostSegmentSpawnServer;
            NetworkedSegmentManager.ClientReconnectedDuringSameRound += OnClientReconnectedDuringSameRound;
            WelrenexNetworkManager.ClientDisconnectedFromServer += OnClientDisconnectedFromServer;
        }

        public MiniMapUnitIndicator GetUnitMiniMapIndicator(UnitType unitType)
        {
            // Returns the first indicator added for a unit of this type, or null when none exists;
            // with several units of one type only the earliest one is found.
            return _miniMapUnitIndicators.FirstOrDefault(x => x.BaseUnit.Type == unitType);
        }

        public void SetVisibility(bool isActive)
        {
            // Only alpha changes, so indicators keep existing and updating while the map is
            // hidden.
            _canvasGroup.alpha = isActive ? 1 : 0;
        }

        private void OnClientReconnectedDuringSameRound()
        {
            SetVisibility(true);
            // A reconnect within the same round has no new segment spawn, so the map is rebuilt
            // from the current segment name.
            InitializeMap(SegmentManager.CurrentSegmentName);
        }

        private void OnPostSegmentSpawnServer()
        {
            // A server that isn't also a client has no minimap to draw, so only a host continues.
            if (!WelrenexNetworkManager.IsClient)
            {
                return;
            }

            // This is happening everytime a player reconnects because
            // this list is cleaned up when server session is being started...
            InitializeMap(SegmentManager.CurrentSegmentName);
        }

        private void OnPostSegmentSpawnClient(string segmentName, Vector3 center, Vector3 extents)
        {
            SetVisibility(true);
            InitializeMap(segmentName);
        }

        private void OnClientDisconnectedFromServer()
        {
            // Disconnecting wipes every indicator, including unit indicators that survive normal
            // segment changes.
            Cleanup();
        }

        private void OnDestroy()
        {
            ClearEventListeners();
        }

        private void OnServerStarted()
        {
            // A host keeps the minimap; only a server without a client destroys it.
            if (WelrenexNetworkManager.IsClient)
            {
                return;
            }

            Destroy(gameObject);
        }

        private void OnUnitVisibilityChanged(BaseUnit baseUnit, bool isVisible)
        {
            // Minion units get no indicator, except the LootGoblin, which is a minion type still
            // shown.
            var skipVision =
                baseUnit.Type.IsMinionUnitType()
                    && baseUnit.Type != UnitType.LootGoblin;

            // Returns without creating anything when the unit is hidden, a skipped minion, dead,
            // or an army unit while the local player controls a monster. An event with isVisible
            // false does not hide an existing indicator here.
            if (!isVisible || skipVision || !baseUnit.Damageable.IsAlive ||
                (PlayerControllerClient.Me != null
                 && PlayerControllerClient.Me.Unit != null
                 && PlayerControllerClient.Me.Unit.Type.IsMonsterUnitType()
                 && baseUnit.Type.IsArmyUnitType()))
            {
                return;
            }

            // A unit that was seen before reuses its indicator instead of getting a second one.
            var existingMiniMapUnitIndicator = _miniMapUnitIndicators.FirstOrDefault(x => x.BaseUnit == baseUnit);
            if (existingMiniMapUnitIndicator != null)
            {
                existingMiniMapUnitIndicator.Show();
                return;
            }

            // Army is the default; monster types not named below, such as any other monster type,
            // keep it.
            var miniMapUnitType = MiniMapUnitType.Army;
            if (baseUnit.Type.IsMonsterUnitType())
            {
                if (baseUnit.Type == UnitType.Bruiser || baseUnit.Type == UnitType.DummyMonster)
                {
                    miniMapUnitType = MiniMapUnitType.Bruiser;
                }
                else if (baseUnit.Type == UnitType.Crawler)
                {
                    miniMapUnitType = MiniMapUnitType.Crawler;
                }
                else if (baseUnit.Type == UnitType.Mechazoid)
                {
                    miniMapUnitType = MiniMapUnitType.MechaZilla;
                }
            }

            // Ownership, then friend status, then LootGoblin are checked in that order and
            // overwrite the monster choice, so the local player's monster shows as Player, not
            // Bruiser.
            if (baseUnit.IsMine)
            {
                miniMapUnitType = MiniMapUnitType.Player;
                if (baseUnit.Type == UnitType.Artillery)
                {
                    // Only the local Artillery unit hooks ability registration, so a crosshair
                    // indicator can be added once its artillery weapon is registered.
                    baseUnit.Abilities.AbilityRegisteredHandler(OnArtilleryAbilityRegisteredHandler);
                }
            }
            else if (baseUnit.SocialController.FriendStatusToLocalPlayer.HasValue)
            {
                // Any friend status other than Friend, when a status is present, is shown as
                // Squad.
                miniMapUnitType = baseUnit.SocialController.FriendStatusToLocalPlayer ==
                                  InSessionFriendType.Friend
                    ? MiniMapUnitType.Friend
                    : MiniMapUnitType.Squad;
            }
            else if (baseUnit.Type == UnitType.LootGoblin)
            {
                miniMapUnitType = MiniMapUnitType.LootGoblin;
            }

            CreateUnitIndicator(miniMapUnitType, baseUnit);
        }

        private void OnArtilleryAbilityRegisteredHandler(BaseAbility baseAbility, int i)
        {
            // Only abilities implementing IArtilleryWeapon qualify, and only when the local unit
            // and its crosshair exist.
            if (!(baseAbility is IArtilleryWeapon) ||
                PlayerControllerClient.Me.Unit == null
                || PlayerControllerClient.Me.Unit.ArtilleryController.Crosshair == null)
            {
                return;
            }

            // This indicator has the same BaseUnit as the player's own indicator, so lookups by
            // unit in this class return whichever of the two was added first.
            var miniMapUnitIndicator = CreateUnitIndicator(MiniMapUnitType.PlayerCrosshair,
                PlayerControllerClient.Me.Unit);
            // The indicator is bound to the player's unit for Setup but then tracks the
            // crosshair's transform instead.
            miniMapUnitIndicator.OverrideFollowTarget(PlayerControllerClient.Me.Unit.ArtilleryController.Crosshair
                .transform);
        }

        private void UpdateSegmentRect()
        {
            var firstBlock = SegmentManager.GetActiveSegmentFirstBlock();
            var lastBlock = SegmentManager.GetActiveSegmentLastBlock();
            // On missing blocks the previous rectangle and size stay in place, and InitializeMap
            // still continues with them.
            if (!firstBlock.HasValue || !lastBlock.HasValue)
            {
                Debug.LogError("First or Last blocks are not assigned");
                return;
            }

            // Example: first block at x 0 with width 20 and last block at x 100 with width 20 give
            // left -10 and right 110, a rectangle 120 wide.
            var left = firstBlock.Value.Position.x - (firstBlock.Value.Width / 2f);
            var right = lastBlock.Value.Position.x + (lastBlock.Value.Width / 2f);
            // Depth is split evenly around zero; a depth of 60 gives bottom -30 and top 30.
            var bottom = -(SegmentManager.GetSegmentDepth() / 2f);
            var top = SegmentManager.GetSegmentDepth() / 2f;

            _activeSegmentRect = Rect.MinMaxRect(left, bottom, right, top);

            // The ratio limited between the allows mini map ratio
            var ratio = Mathf.Clamp(_miniMapHeight / _activeSegmentRect.height,
                MIN_MINI_MAP_ALLOWED_RATIO, MAX_MINI_MAP_ALLOWED_RATIO);

            MiniMapSize = new Vector2(_activeSegmentRect.width * ratio, _activeSegmentRect.height * ratio);
            _segmentMapImage.rectTransform.sizeDelta = MiniMapSize;
            // The image is re-enabled here because Cleanup disables it.
            _segmentMapImage.enabled = true;

            // The container matches the image size so indicator positions computed from
            // MiniMapSize line up with the map picture.
            _unitIndicatorsContainer.sizeDelta = MiniMapSize;
        }

        private void UpdateUnitIndicatorsOfSegmentChange()
        {
            // Unit indicators survive segment changes, so they must be told the new size and
            // rectangle or they would keep placing themselves with the old segment's data.
            foreach (var miniMapUnitIndicator in _miniMapUnitIndicators)
            {
                miniMapUnitIndicator.UpdateActiveSegmentMapData(MiniMapSize, _activeSegmentRect);
            }
        }

        /// <summary>
        /// Run by the server and clients, after segment spawn logic is
        /// Responible for creating all indicators
        /// </summary>
        /// <param name="segmentName"></param>
        private void InitializeMap(string segmentName)
        {
            // Cleanup must run first so the previous segment's indicators are gone before new ones
            // are added to the same lists.
            TryCleanupPreviousSegment();

            // Must come before every creator below, since each indicator's Setup copies
            // MiniMapSize and _activeSegmentRect at creation.
            UpdateSegmentRect();

            CreateHealthBuildingIndicators();
            CreateRegularBuildingIndicators();

            CreateBarricadeIndicators();
            CreateGatlingGunIndicators();

            CreateSpawnAreaIndicator();
            CreateCapturePointIndicators();
            CreateBlockerIndicators();
            CreateDefensePointIndicator();
            CreateObjectiveIndicators();

            // Removing before adding keeps a single subscription however many times InitializeMap
            // runs.
            MonoSingleton<ObjectivePointsManager>.instance.ObjectivePointRegistered -= OnObjectivePointRegistered;
            MonoSingleton<ObjectivePointsManager>.instance.ObjectivePointRegistered += OnObjectivePointRegistered;

            // Beyond this point, all indicators and minimap data is created
            UpdateUnitIndicatorsOfSegmentChange();
        }

        private void TryCleanupPreviousSegment()
        {
            // Counts are read once; Unity's Destroy is deferred until after the current frame's
            // update, so the Destroyed callbacks that remove from these lists don't change them
            // during the loops.
            var buildings = _miniMapBuildingIndicators.Count;
            for (var index = 0; index < buildings; index++)
            {
                Destroy(_miniMapBuildingIndicators[index].gameObject);
            }

            var spawnAreas = _miniMapSpawnAreaIndicators.Count;
            for (var index = 0; index < spawnAreas; index++)
            {
                Destroy(_miniMapSpawnAreaIndicators[index].gameObject);
            }

            var capturePoints = _miniMapCapturePointIndicators.Count;
            for (var index = 0; index < capturePoints; index++)
            {
                Destroy(_miniMapCapturePointIndicators[index].gameObject);
            }

            var blockerIndicators = _miniMapBlockerIndicators.Count;
            for (var index = 0; index < blockerIndicators; index++)
            {
                Destroy(_miniMapBlockerIndicators[index].gameObject);
            }

            // Entries whose indicator was already destroyed, for example by
            // OnObjectivePointReached, compare equal to null under Unity's overloaded equality and
            // are skipped.
            foreach (var keyValuePair in _mapObjectiveIndicators)
            {
                if (keyValuePair.Value == null || keyValuePair.Value.gameObject == null)
                {
                    continue;
                }

                Destroy(keyValuePair.Value.gameObject);
            }

            // Lists are cleared directly; the deferred Destroyed callbacks that arrive later call
            // Remove on items no longer present, which does nothing.
            _miniMapCapturePointIndicators.Clear();
            _miniMapBuildingIndicators.Clear();
            _miniMapSpawnAreaIndicators.Clear();
            _miniMapBlockerIndicators.Clear();
            _mapObjectiveIndicators.Clear();
        }

        private void CreateHealthBuildingIndicators()
        {
            // FindObjectsOfType returns only active objects, so inactive health bonuses get no
            // indicator.
            var healthBonuses = FindObjectsOfType<HealthBonus>();
            foreach (var healthBonus in healthBonuses)
            {
                var building = healthBonus.GetComponent<Building>();
                // Bonuses without a Building, without a Damageable, or already destroyed are
                // skipped.
                if (building == null || building.Damageable == null || !building.Damageable.IsAlive)
                {
                    continue;
                }

                CreateBuildingIndicator(MiniMapUnitType.HealthBuilding, building);
            }
        }

        private void CreateRegularBuildingIndicators()
        {
            // Every Building is scanned, including those with a health bonus, barricade or turret,
            // so such a building can get a second indicator here depending on its destruction
            // value type.
            var buildings = FindObjectsOfType<Building>();
            foreach (var building in buildings)
            {
                // Unlike the other building passes, liveness isn't checked; only a null building
                // or missing Damageable is skipped.
                if (building == null || building.Damageable == null)
                {
                    continue;
                }

                switch (building.DestructionValueType)
                {
                    case DestructionValueType.None:
                        // No minimap indicators were created for invisible wall yet containing none destruction value type
                        break;
                    case DestructionValueType.Normal:
                        CreateBuildingIndicator(MiniMapUnitType.NormalBuilding, building, true);
                        break;
                    case DestructionValueType.Large:
                        CreateBuildingIndicator(MiniMapUnitType.LargeBuilding, building, true);
                        break;
                    case DestructionValueType.Hero:
                        CreateBuildingIndicator(MiniMapUnitType.HeroBuilding, building, true);
                        break;
                    default:
                        // An unlisted destruction value type throws, which stops InitializeMap
                        // before the remaining indicator kinds are created.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        private MiniMapBuildingIndicator CreateBuildingIndicator(MiniMapUnitType unitType, Building building,
            bool useRealDimensions = false)
        {
            var miniMapUnitIndicator =
                GameResourceManager.MiniMapIndicatorsResourceManager.GetPrefab(unitType);
            // The prefab is cast after instantiation; if its component isn't a building indicator
            // the cast yields null and nothing is tracked.
            var miniMapBuildingIndicator = Instantiate(miniMapUnitIndicator) as MiniMapBuildingIndicator;
            if (miniMapBuildingIndicator == null)
            {
                Debug.LogError("Tried to CreateBuildingIndiactor but no MiniMapBuildingIndicator component was found");
                return null;
            }

            // Passing false keeps the prefab's local layout instead of preserving its world
            // position under the container.
            miniMapBuildingIndicator.transform.SetParent(_unitIndicatorsContainer, false);
            miniMapBuildingIndicator.Setup(building, MiniMapSize, _activeSegmentRect);
            // Removal from the list on Destroyed keeps it holding only live building indicators.
            miniMapBuildingIndicator.Destroyed += OnBuildingIndicatorDestroyed;

            // When true the indicator is sized and rotated from the building itself; otherwise the
            // prefab's own size is kept.
            if (useRealDimensions)
            {
                miniMapBuildingIndicator.SetSizeAndRotation(building);
            }

            _miniMapBuildingIndicators.Add(miniMapBuildingIndicator);
            return miniMapBuildingIndicator;
        }

        private void CreateSpawnAreaIndicator()
        {
            var miniMapUnitIndicator =
                GameResourceManager.MiniMapIndicatorsResourceManager.GetPrefab(MiniMapUnitType.SpawnArea);
            // One spawn area indicator is made per InitializeMap call, with no world object passed
            // to Setup.
            var miniMapSpawnAreaIndicator = Instantiate(miniMapUnitIndicator) as MiniMapSpawnAreaIndicator;
            if (miniMapSpawnAreaIndicator == null)
            {
                Debug.LogError("Tried to CreateBuildingIndiactor but no MiniMapBuildingIndicator component was found");
                return;
            }

            miniMapSpawnAreaIndicator.transform.SetParent(_unitIndicatorsContainer, false);
            miniMapSpawnAreaIndicator.Setup(MiniMapSize, _activeSegmentRect);
            miniMapSpawnAreaIndicator.Destroyed += OnSpawnAreaIndicatorDestroyed;

            _miniMapSpawnAreaIndicators.Add(miniMapSpawnAreaIndicator);
        }

        private void CreateCapturePointIndicator(CapturePoint capturePoint)
        {
            var miniMapUnitIndicator =
                GameResourceManager.MiniMapIndicatorsResourceManager.GetPrefab(MiniMapUnitType.CapturePoint);
            var miniMapCapturePointIndicator = Instantiate(miniMapUnitIndicator) as MiniMapCapturePointIndicator;
            if (miniMapCapturePointIndicator == null)
            {
                Debug.LogError(
                    "Tried to CreateCapturePointIndicator but no MiniMapCapturePointIndicator component was found");
                return;
            }

            miniMapCapturePointIndicator.transform.SetParent(_unitIndicatorsContainer, false);
            miniMapCapturePointIndicator.Setup(capturePoint, MiniMapSize, _activeSegmentRect);
            miniMapCapturePointIndicator.Destroyed += CapturePointIndicatorOnDestroyed;

            _miniMapCapturePointIndicators.Add(miniMapCapturePointIndicator);
        }

        private void CreateCapturePointIndicators()
        {
            // One indicator per capture point listed by the manager at the time InitializeMap
            // runs; points added later get none here.
            foreach (var capturePoint in MonoSingleton<CapturePointManager>.instance.CapturePoints)
            {
                CreateCapturePointIndicator(capturePoint);
            }
        }

        private void CreateBlockerIndicators()
        {
            var rifts = FindObjectsOfType<Rift>();
            foreach (var rift in rifts)
            {
                // A rift without a BoxCollider in its children has nothing to size the indicator
                // from, so it's skipped.
                var collider = rift.GetComponentInChildren<BoxCollider>();
                if (collider == null)
                {
                    continue;
                }

                var miniMapBlockIndicator =
                    GameResourceManager.MiniMapIndicatorsResourceManager.GetPrefab(MiniMapUnitType.Rift);
                var miniMapBlockerIndicator =
                    Instantiate(miniMapBlockIndicator) as MiniMapBlockerIndicator;
                if (miniMapBlockerIndicator == null)
                {
                    Debug.LogError(
                        "Tried to CreateBuildingIndiactor but no MiniMapBlockerIndicator component was found");
                    // Every iteration uses the same Rift prefab, so a failed cast would fail for
                    // every remaining rift; the loop stops instead of continuing.
                    break;
                }

                miniMapBlockerIndicator.transform.SetParent(_unitIndicatorsContainer, false);
                miniMapBlockerIndicator.Setup(collider, MiniMapSize, _activeSegmentRect);
                // The blocker takes its size and rotation from the collider rather than from the
                // prefab.
                miniMapBlockerIndicator.SetSizeAndRotation(collider);
                miniMapBlockerIndicator.Destroyed += RiftIndicatorOnDestroyed;

                _miniMapBlockerIndicators.Add(miniMapBlockerIndicator);
            }
        }

        private void CreateBarricadeIndicators()
        {
            var barricades = FindObjectsOfType<Barricade>();
            foreach (var barricade in barricades)
            {
                var building = barricade.GetComponent<Building>();
                if (building == null || building.Damageable == null || !building.Damageable.IsAlive)
                {
                    continue;
                }

                // Barricades keep the prefab's fixed icon size rather than the building's real
                // footprint.
                CreateBuildingIndicator(MiniMapUnitType.Barricade, building, false);
            }
        }

        private void CreateGatlingGunIndicators()
        {
            var gatlingTurrets = FindObjectsOfType<GatlingTurret>();
            foreach (var gatlingTurret in gatlingTurrets)
            {
                var building = gatlingTurret.GetComponent<Building>();
                if (building == null || building.Damageable == null || !building.Damageable.IsAlive)
                {
                    continue;
                }

                // Gatling turrets, like barricades, keep the prefab's fixed icon size.
                CreateBuildingIndicator(MiniMapUnitType.GatlingGun, building, false);
            }
        }

        private void OnObjectivePointRegistered(ObjectivePoint objectivePoint)
        {
            // Objective points registered after InitializeMap get their indicator through this
            // handler.
            CreateObjectiveIndicator(objectivePoint);
        }

        private void CreateObjectiveIndicators()
        {
            foreach (var objectivePoint in MonoSingleton<ObjectivePointsManager>.instance.AvailableObjectivePoints)
            {
                CreateObjectiveIndicator(objectivePoint);
            }
        }

        private void CreateObjectiveIndicator(ObjectivePoint objectivePoint)
        {
            // Points whose visual container is inactive get no indicator, and aren't subscribed to
            // for reached events.
            if (!objectivePoint.IsVisualConatinerActive)
            {
                return;
            }

            var miniMapUnitIndicator =
                GameResourceManager.MiniMapIndicatorsResourceManager.GetPrefab(MiniMapUnitType.Objective);
            var miniMapObjectiveIndicator = Instantiate(miniMapUnitIndicator) as MiniMapObjectiveIndicator;
            if (miniMapObjectiveIndicator == null)
            {
                Debug.LogErrorFormat("Tried to CreateObjectiveIndicator but no ObjectiveIndicator component was found with Type: {0}",
                    MiniMapUnitType.Objective);
                return;
            }

            miniMapObjectiveIndicator.transform.SetParent(_unitIndicatorsContainer, false);
            miniMapObjectiveIndicator.Setup(objectivePoint.transform, MiniMapSize, _activeSegmentRect);

            // Add throws on a point that already has an entry; the dictionary is emptied only by
            // TryCleanupPreviousSegment and Cleanup.
            _mapObjectiveIndicators.Add(objectivePoint, miniMapObjectiveIndicator);

            // Removing before adding keeps one subscription per point across repeated calls.
            objectivePoint.ObjectivePointReached -= OnObjectivePointReached;
            objectivePoint.ObjectivePointReached += OnObjectivePointReached;
        }

        private void OnObjectivePointReached(ObjectivePoint targetObjectivePoint)
        {
            MiniMapObjectiveIndicator miniMapObjectiveIndicator;
            // TryGetValue leaves the out value null on a miss, so the null check covers both
            // unknown points and already destroyed indicators.
            _mapObjectiveIndicators.TryGetValue(targetObjectivePoint, out miniMapObjectiveIndicator);
            if (miniMapObjectiveIndicator == null)
            {
                return;
            }

            // The dictionary entry stays and now holds a destroyed object, which later cleanups
            // skip through their null check.
            Destroy(miniMapObjectiveIndicator.gameObject);
        }

        public MiniMapDefensePointIndicator CreateDefensePointIndicator()
        {
            var defensePoint = FindObjectOfType<DefensePoint>();
            // Only the first active DefensePoint found is used; none, no Damageable, or a dead one
            // returns null with nothing created.
            if (defensePoint == null || defensePoint.Damageable == null || !defensePoint.Damageable.IsAlive)
            {
                return null;
            }

            var miniMapUnitIndicator =
                GameResourceManager.MiniMapIndicatorsResourceManager.GetPrefab(MiniMapUnitType.DefensePoint);
            var miniMapDefensePointIndicator = Instantiate(miniMapUnitIndicator) as MiniMapDefensePointIndicator;
            if (miniMapDefensePointIndicator == null)
            {
                Debug.LogError(
                    "Tried to CreateDefensePointIndiactor but no MiniMapDefensePointIndicator component was found");
                return null;
            }

            // Kept in no list and given no Destroyed handler; Cleanup reaches it by scanning the
            // container's children.
            miniMapDefensePointIndicator.transform.SetParent(_unitIndicatorsContainer, false);
            miniMapDefensePointIndicator.Setup(defensePoint, MiniMapSize, _activeSegmentRect);
            return miniMapDefensePointIndicator;
        }

        private MiniMapUnitIndicator CreateUnitIndicator(MiniMapUnitType type, BaseUnit baseUnit)
        {
            var baseMiniMapUnitIndicator = GameResourceManager.MiniMapIndicatorsResourceManager.GetPrefab(type);
            // Two separate checks distinguish a type with no registered prefab from a prefab whose
            // component isn't a unit indicator.
            if (baseMiniMapUnitIndicator == null)
            {
                Debug.LogErrorFormat(
                    "Tried to CreateUnitIndicator but no MiniMapUnitIndicator prefab was found with Type: {0}", type);
                return null;
            }

            var miniMapUnitIndicator = Instantiate(baseMiniMapUnitIndicator) as MiniMapUnitIndicator;
            if (miniMapUnitIndicator == null)
            {
                Debug.LogErrorFormat(
                    "Tried to CreateUnitIndicator but no MiniMapUnitIndicator component was found with Type: {0}", type);
                return null;
            }

            miniMapUnitIndicator.transform.SetParent(_unitIndicatorsContainer, false);
            miniMapUnitIndicator.Setup(baseUnit, MiniMapSize, _activeSegmentRect);
            // Keeps _miniMapUnitIndicators limited to live indicators, which the lookups in
            // OnUnitVisibilityChanged and GetUnitMiniMapIndicator rely on.
            miniMapUnitIndicator.Destroyed += OnUnitIndicatorDestroyed;

            _miniMapUnitIndicators.Add(miniMapUnitIndicator);
            return miniMapUnitIndicator;
        }

        private void CapturePointIndicatorOnDestroyed(MiniMapBaseIndicator miniMapBaseIndicator)
        {
            // Each Destroyed handler casts back to its own type; an indicator of another type logs
            // an error and leaves the list unchanged.
            var miniMapCapturePointIndicator = miniMapBaseIndicator as MiniMapCapturePointIndicator;
            if (miniMapCapturePointIndicator == null)
            {
                Debug.LogError("Tried to remove MiniMapCapturePointIndicator but it's null");
                return;
            }

            _miniMapCapturePointIndicators.Remove(miniMapCapturePointIndicator);
        }

        private void OnBuildingIndicatorDestroyed(MiniMapBaseIndicator miniMapBaseIndicator)
        {
            var miniMapBuildingIndicator = miniMapBaseIndicator as MiniMapBuildingIndicator;
            if (miniMapBuildingIndicator == null)
            {
                Debug.LogError("Tried to remove MiniMapBuildingIndicator but it's null");
                return;
            }

            _miniMapBuildingIndicators.Remove(miniMapBuildingIndicator);
        }

        private void OnSpawnAreaIndicatorDestroyed(MiniMapBaseIndicator miniMapBaseIndicator)
        {
            var miniMapSpawnAreaIndicator = miniMapBaseIndicator as MiniMapSpawnAreaIndicator;
            if (miniMapSpawnAreaIndicator == null)
            {
                Debug.LogError("Tried to remove MiniMapSpawnAreaIndicator but it's null");
                return;
            }

            _miniMapSpawnAreaIndicators.Remove(miniMapSpawnAreaIndicator);
        }

        private void OnUnitIndicatorDestroyed(MiniMapBaseIndicator miniMapBaseIndicator)
        {
            var miniMapUnitIndicator = miniMapBaseIndicator as MiniMapUnitIndicator;
            if (miniMapUnitIndicator == null)
            {
                Debug.LogError("Tried to remove MiniMapUnitIndicator but it's null");
                return;
            }

            _miniMapUnitIndicators.Remove(miniMapUnitIndicator);
        }

        private void RiftIndicatorOnDestroyed(MiniMapBaseIndicator miniMapBaseIndicator)
        {
            var miniMapBlockerIndicator = miniMapBaseIndicator as MiniMapBlockerIndicator;
            if (miniMapBlockerIndicator == null)
            {
                Debug.LogError("Tried to remove MiniMapBlockerIndicator but it's null");
                return;
            }

            _miniMapBlockerIndicators.Remove(miniMapBlockerIndicator);
        }

        private void ClearEventListeners()
        {
            // Undoes the static subscriptions made in Start so a destroyed minimap no longer
            // receives events.
            NetworkedSegmentManager.PostSegmentSpawnClient -= OnPostSegmentSpawnClient;
            NetworkedSegmentManager.PostSegmentSpawnServer -= OnPostSegmentSpawnServer;
            NetworkedSegmentManager.ClientReconnectedDuringSameRound -= OnClientReconnectedDuringSameRound;
            UnitManager.UnitVisibilityChanged -= OnUnitVisibilityChanged;
            WelrenexNetworkManager.ClientDisconnectedFromServer -= OnClientDisconnectedFromServer;
        }

        private void Cleanup()
        {
            // Because we're cleaning up gameobjects from lists that we might also remove before
            // We need to grab again the components cached in the containers

            var miniMapBaseIndicators = _unitIndicatorsContainer.GetComponentsInChildren<MiniMapBaseIndicator>();
            foreach (var miniMapBaseIndicator in miniMapBaseIndicators)
            {
                Destroy(miniMapBaseIndicator.gameObject);
            }

            // Every collection is emptied here, unit indicators included, so the next
            // InitializeMap and visibility events rebuild the map from scratch.
            _miniMapCapturePointIndicators.Clear();
            _miniMapUnitIndicators.Clear();
            _miniMapBuildingIndicators.Clear();
            _miniMapSpawnAreaIndicators.Clear();
            _miniMapBlockerIndicators.Clear();
            _mapObjectiveIndicators.Clear();
            // Clearing the sprite and disabling the image leaves nothing of the old segment
            // visible until UpdateSegmentRect enables it again.
            _segmentMapImage.sprite = null;
            _segmentMapImage.enabled = false;

            SetVisibility(false);
        }
    }
}
