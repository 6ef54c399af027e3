/*
 * Fills and animates a rank-up panel showing the new rank, up to two new unit portraits, an
 * optional new map and, in the lobby, a grid of ability icons. ShowInGame and ShowInLobby each
 * resize the container and run SetBasic, which turns on the background blocker and fills the
 * units, map, rank and disclaimer text. The two paths differ in when the disclaimer is visible and
 * in the lobby's ability icons. The lobby path first builds icons into _abilityIconAnimators, and
 * the ShowInLobbyWithDelay coroutine then reads that array to reveal them one by one. Hide
 * destroys the spawned icons, plays the hide animation and releases the blocker.
 */
using Assets.Scripts.Abilities;
using Assets.Scripts.Managers;
using Assets.Scripts.Managers.Sprites;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;
using RSG;
using SRF;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MideRel.Extensions;

namespace Assets.Scripts.Lobby.Popups
{
    public class LeveledUpPopup : MonoSingleton<LeveledUpPopup>
    {
        /// <summary>
        /// With four or fewer abilities every icon goes in the top row; above that
        /// GetAbilityPlacment splits them over both rows.
        /// </summary>
        private const int MAXIMUM_ABILITIES_IN_ONLY_SINGLE_ROW = 4;
        /// <summary>
        /// Container heights in UI units, applied by SetPopupHeight; the in-game height is used on
        /// the path that builds no ability rows.
        /// </summary>
        private const int IN_GAME_HEIGHT = 606;
        private const int LOBBY_HEIGHT = 900;
        private const string IN_GAME_DISCLAIMER = "New units opened and are available. Try them now.";
        private const string LOBBY_DISCLAIMER = "New units and abilities are available. Open chests to find them.";

        [Tooltip("Rank image")]
        [SerializeField]
        private Image Rank;

        [Tooltip("first new unit image")]
        [SerializeField]
        private Image FirstNewUnit;

        [Tooltip("first new unit background image")]
        [SerializeField]
        private Image FirstNewUnitBackground;

        [Tooltip("second new unit image")]
        [SerializeField]
        private Image SecondNewUnit;

        [Tooltip("second new unit background image")]
        [SerializeField]
        private Image SecondNewUnitBackground;

        [Tooltip("new map image")]
        [SerializeField]
        private Image NewMap;

        [Tooltip("new map background image")]
        [SerializeField]
        private Image NewMapBackground;

        [Tooltip("new map container")]
        [SerializeField]
        private GameObject NewMapContainer;

        [Tooltip("popup container")]
        [SerializeField]
        private GameObject PopupContainer;

        [Tooltip("Background click blocker")]
        [SerializeField]
        private GameObject BackgroundBlocker;

        [Tooltip("first new unit container")]
        [SerializeField]
        private GameObject FirstNewUnitContainer;

        [Tooltip("second new unit container")]
        [SerializeField]
        private GameObject SecondNewUnitContainer;

        [Tooltip("ability icon prefab")]
        [SerializeField]
        private GameObject AbilityIconPrefab;

        [Tooltip("abilities top row")]
        [SerializeField]
        private Transform AbilitiesTopRow;

        [Tooltip("abilities bottom row")]
        [SerializeField]
        private Transform AbilitiesBottomRow;

        [Tooltip("disclaimer text")]
        [SerializeField]
        private TMPro.TextMeshProUGUI Disclaimer;

        [Tooltip("rankText text")]
        [SerializeField]
        private TMPro.TextMeshProUGUI RankText;

        [Tooltip("arenaName text")]
        [SerializeField]
        private TMPro.TextMeshProUGUI ArenaName;

        [Tooltip("Popoup Animator")]
        [SerializeField]
        private Animator Animator;

        /// <summary>
        /// Seconds between consecutive icon Show triggers in ShowInLobbyWithDelay.
        /// </summary>
        [Tooltip("The time it take between each ability icon apearing")]
        [SerializeField]
        private float _abilityIconDelayShowTime;

        /// <summary>
        /// One slot per entry of the last lobby item array, by index; a slot stays null for a
        /// skipped Bite item, and the array is empty when the items were null.
        /// </summary>
        private Animator[] _abilityIconAnimators;

        public bool IsDisplayed
        {
            get
            {
                // True only while this object and all its parents are active.
                return gameObject.activeInHierarchy;
            }
        }

        public string Name
        {
            get
            {
                return "LeveledUpInGamePopup";
            }
        }

        public void Hide(bool isConfirm)
        {
            // Icons are destroyed here so the next ShowInLobby starts with empty rows; Unity's
            // Destroy takes effect at the end of the frame.
            DestroyAbilities();
            Animator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.Hide);
            SetBackgroundBlocker(isActive: false);
        }

        private void DestroyAbilities()
        {
            // Both child lists are taken before any Destroy call, and every child of each row is
            // removed, whatever created it.
            var topRokekWidths = AbilitiesTopRow.GetChildren();
            var bottomrokekWides = AbilitiesBottomRow.GetChildren();

            foreach (var row in topRokekWidths)
            {
                Destroy(row.gameObject);
            }

            foreach (var row in bottomrokekWides)
            {
                Destroy(row.gameObject);
            }
        }

        public void ShowInGame(ArenaUnlockData arenaUnlockData)
        {
            SetPopupHeight(IN_GAME_HEIGHT);
            SetBasic(arenaUnlockData, false);
            // In game the disclaimer appears only when at least one new unit is listed; no ability
            // icons are built on this path, and the animation starts at once.
            Disclaimer.gameObject.SetActive(arenaUnlockData.Roles != null && arenaUnlockData.Roles.Length > 0);

            Animator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.ShowLeveledUpPoup);
        }

        public void ShowInLobby(ArenaUnlockData arenaUnlockData)
        {
            SetPopupHeight(LOBBY_HEIGHT);
            SetBasic(arenaUnlockData, true);
            SetAbilities(arenaUnlockData.Items);

            // The lobby disclaimer appears when there is any new unit or any new ability.
            bool hasUnit = arenaUnlockData.Roles != null && arenaUnlockData.Roles.Length > 0;
            bool hasAbilities = arenaUnlockData.Items != null && arenaUnlockData.Items.Length > 0;
            bool hasNewItems = hasUnit || hasAbilities;

            Disclaimer.gameObject.SetActive(hasNewItems);
            // The icons already exist from SetAbilities above; only their reveal and the popup
            // animation are delayed.
            StartCoroutine(ShowInLobbyWithDelay());
        }

        private IEnumerator ShowInLobbyWithDelay()
        {
            // Waits two seconds before opening the popup, then two more before the first icon;
            // e.g. three icons at 0.5 s each appear about 4, 4.5 and 5 s after the call.
            yield return new WaitForSeconds(2f);
            Animator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.ShowLeveledUpPoup);
            yield return new WaitForSeconds(2f);

            for (int i = 0; i < _abilityIconAnimators.Length; i++)
            {
                // Skipped Bite slots are null and are passed over with no delay.
                if (_abilityIconAnimators[i] == null)
                {
                    continue;
                }

                _abilityIconAnimators[i].TrySetTrigger(AnimatorConsts.AnimatorParameterName.Show);
                yield return new WaitForSeconds(_abilityIconDelayShowTime);
            }
        }

        /// <summary>
        /// Shared by both show paths; units, map and rank are reset from the new data on every
        /// show.
        /// </summary>
        private void SetBasic(ArenaUnlockData arenaUnlockData, bool isLobby)
        {
            SetBackgroundBlocker(isActive: true);
            SetNewUnits(arenaUnlockData.Roles);
            SetNewMap(arenaUnlockData.NewMapId);
            SetRank(arenaUnlockData.NewArena);
            SetDisclaimer(isLobby);
        }

        private void SetPopupHeight(int height)
        {
            // Keeps the container's current rect width as the x size and replaces only the height.
            var popupRectTransform = (RectTransform)PopupContainer.transform;

            popupRectTransform.sizeDelta = new Vector2(
                popupRectTransform.rect.width,
                height);
        }

        private void SetAbilities(ArmoryItemData[] items)
        {
            // A null list leaves an empty array so the reveal coroutine loops zero times.
            if (items == null)
            {
                _abilityIconAnimators = new Animator[0];
                return;
            }

            _abilityIconAnimators = new Animator[items.Length];
            
            for (int i = 0; i < items.Length; i++)
            {
				// Bite entries get no icon, but they still count in items.Length and keep their
				// index, so they shift how the other icons split between rows.
				if (items[i].Id == AbilityType.Bite) 
				{
					continue;
				}


                var icon = Instantiate(AbilityIconPrefab);
                // Position is one-based, and the total includes skipped entries.
                var parentRow = GetAbilityPlacment(items.Length, i + 1);
                // A row is activated when it receives an icon.
                parentRow.gameObject.SetActive(true);
                icon.transform.SetParent(parentRow, false);
                icon.GetComponent<AbilityIcon>().SetAbilityIcon(items[i].Id);
                // Stored at the item's own index, so the reveal follows the item order.
                _abilityIconAnimators[i] = icon.GetComponent<Animator>();
            }
        }

        /// <summary>
        /// Picks a row from the total count and the one-based position. For an even total the first
        /// (total + 2) / 2 go on top, e.g. 6 puts items 1–4 on top and 5–6 below; for an odd total
        /// the first (total + 1) / 2 go on top, e.g. 5 puts 1–3 on top and 4–5 below.
        /// </summary>
        private Transform GetAbilityPlacment(int total, int current)
        {
            if (total <= MAXIMUM_ABILITIES_IN_ONLY_SINGLE_ROW)
            {
                return AbilitiesTopRow;
            }

            // True when total is even.
            bool isOdd = (total % 2) == 0;

            if (isOdd)
            {
                bool isBelow = current <= ((total + 2) / 2);
                return (!isBelow) ? AbilitiesBottomRow : AbilitiesTopRow;
            }
            else
            {
                bool isBelow = current <= ((total + 1) / 2);
                return (!isBelow) ? AbilitiesBottomRow : AbilitiesTopRow;
            }
        }

        private void SetBackgroundBlocker(bool isActive)
        {
            BackgroundBlocker.SetActive(isActive);
        }

        private void SetNewUnits(UnitType[] newUnits)
        {
            // Both unit containers are hidden first, so a null, empty or oversized list leaves
            // none visible.
            SetActiveStateOfNewUnits(false, false);

            if (newUnits == null)
            {
                return;
            }

            // Only one or two units can be displayed; more than two logs an error and shows none.
            switch (newUnits.Length)
            {
                case 0:
                    break;
                case 1:
                    SetFirstNewUnit(newUnits[0]);
                    SetActiveStateOfNewUnits(true, false);
                    break;
                case 2:
                    SetFirstNewUnit(newUnits[0]);
                    SetSecondNewUnit(newUnits[1]);
                    SetActiveStateOfNewUnits(true, true);
                    break;
                default:
                    UnityEngine.Debug.LogError("Received illegal number of Units at end of round, LevelUPInGamePopup");
                    break;
            }
        }

        private void SetNewMap(string newMapId)
        {
            // Valid only when the id is non-empty and exactly matches a MapType member name, which
            // also guarantees the Enum.Parse below succeeds.
            var isValid = !newMapId.IsNullOrEmpty() && System.Enum.IsDefined(typeof(MapType), newMapId);

            // A null or empty id hides the map silently; only a non-empty unknown name is logged.
            if (!isValid && !newMapId.IsNullOrEmpty())
            {
                UnityEngine.Debug.LogWarning(string.Format("Invalid Level name was entered in the game server!!!!! name - {0}", newMapId));
            }

            NewMapContainer.SetActive(isValid);

            if (!isValid)
            {
                return;
            }

            var mapType = (MapType)System.Enum.Parse(typeof(MapType), newMapId);

            SetNewMap(mapType, NewMap, NewMapBackground);
        }

        private void SetNewMap(MapType mapType, Image newMap, Image mapBackground)
        {
            newMap.sprite = SpriteManager.instance.GetMapIconImage(mapType);
            mapBackground.sprite = SpriteManager.instance.GetMapIconBackgroundImage(mapType);
        }

        private void SetActiveStateOfNewUnits(bool firstUnit, bool secondUnit)
        {
            FirstNewUnitContainer.SetActive(firstUnit);
            SecondNewUnitContainer.SetActive(secondUnit);
        }

        private void SetDisclaimer(bool isLobby)
        {
            Disclaimer.text = (isLobby) ? LOBBY_DISCLAIMER : IN_GAME_DISCLAIMER;
        }

        private void SetFirstNewUnit(UnitType unitType)
        {
            SetNewUnit(unitType, FirstNewUnit, FirstNewUnitBackground);
        }

        private void SetSecondNewUnit(UnitType unitType)
        {
            SetNewUnit(unitType, SecondNewUnit, SecondNewUnitBackground);
        }

        private void SetNewUnit(UnitType unitType, Image newUnit, Image unitBackground)
        {
            // The unit sprite arrives through a promise, and the background is set in the same
            // callback, so both images change only once the load resolves, possibly after the
            // popup is already visible.
            ArmorySpriteManager.GetUnitImage(unitType).Done(unitImageSprite =>
            {
                newUnit.sprite = unitImageSprite;
                // Army unit types get the army background; every other type gets the monster one.
                var unitMetaType = (unitType.IsArmyUnitType()) ? UnitMetaType.Army : UnitMetaType.Monster;
                unitBackground.sprite = SpriteManager.instance.GetUnitTypeBackgroundImage(unitMetaType);
            });
        }

        /// <summary>
        /// One rank number drives the rank sprite, the "Class N" label (e.g. 3 gives "Class 3") and
        /// the arena name.
        /// </summary>
        private void SetRank(int rank)
        {
            Rank.sprite = SpriteManager.instance.GetRankImage(rank);
            RankText.text = string.Format("Class {0}", rank);
            ArenaName.text = DisplayNameManager.instance.GetArenaName(rank);
        }

        protected override void InternalInit()
        {
        }

        protected override void InternalOnDestroy()
        {
        }
    }
}
