/*
 * Shows an icon and an arrow that point toward a target transform while that target lies outside
 * an inset rectangle of the screen. BindToTarget picks the icon and arrow pair from the target's
 * components: a BaseMonster, a LootGoblin BaseUnit, or the defense point pair for anything else.
 * SetIndicator stores that pair and shows it. After that, each Update projects the target into
 * screen space and hides the pair while the target is inside the rectangle. Otherwise it clamps
 * the indicator to the rectangle's edge, rotates the arrow, and decides visibility from the
 * monster's state. The component disables itself once its target is gone.
 */
using System;
using System.Collections;
using System.Linq;
using Assets.Scripts.Managers;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Utils;
using UnityEngine;
using Assets.Scripts.Units;

namespace Assets.Scripts.UI
{
   public class OutOfScreenIndicator : MonoBehaviour
   {
      /// <summary>
      /// Percentage of screen height, used as the same pixel inset on all four edges by both
      /// IsInScreen and ClampIndicatorPositionToScreen. For example, a 1080 pixel high screen with
      /// 15 gives a 162 pixel inset.
      /// </summary>
      [SerializeField]
      [Tooltip("Desired offset of the indicator from the edge of the screen (as percentage of screen height")]
      private float _offsetRatio = 15f;

      [Tooltip("The transform of the arrow pointing towards the monster")]
      [SerializeField]
      private Transform _arrowTransform;

      [Tooltip("The colored arrow for pointing towards a monster")]
      [SerializeField]
      private GameObject _monsterArrow;

      [Tooltip("The colored arrow for pointing towards a defense point")]
      [SerializeField]
      private GameObject _defensePointArrow;

      /// <summary>
      /// BindToTarget uses this as the arrow for loot goblin targets.
      /// </summary>
      [SerializeField]
      [Tooltip("The colored arrow for pointing towards a defense point")]
      private GameObject _lootGoblinArrow;

      /// <summary>
      /// Both BindToTarget overloads search this array by UnitType, so loot goblins also need an
      /// entry whose type is LootGoblin.
      /// </summary>
      [Tooltip("An array of structs referencing the gameobject of a monster icons, and the type of the monster it displays")]
      [SerializeField]
      private MonsterTypeImage[] _monsterIcons;
      [Tooltip("The gameobject of the Defense Point icons")]
      [SerializeField]
      private GameObject _defensePointIcon;

      /// <summary>
      /// OutOfScreenIndicatorManager compares this with a new target so it can reuse an existing
      /// indicator instead of creating a second one.
      /// </summary>
      public Transform TargetTransform { get { return _targetTransform; } }
      /// <summary>
      /// Set only for BaseMonster targets and null otherwise. HandleIndicatorVisibility uses that
      /// null to tell monsters apart from other targets.
      /// </summary>
      public BaseMonster TargetMonster { get { return _targetMonster; } }

      private Transform _targetTransform;
      private BaseMonster _targetMonster;
      /// <summary>
      /// The pair chosen at binding. SetVisible toggles only these two and treats the icon's active
      /// state as the state of both.
      /// </summary>
      private GameObject _currentIcon
         ,_currentArrow;

      
      [Serializable]
      public class MonsterTypeImage
      {
         public GameObject MonsterImage;
         public UnitType MonsterType;
      }

      /// <summary>
      /// Every icon and arrow starts inactive, so only the pair later chosen by SetIndicator ever
      /// appears. Because the icon starts inactive, the first SetVisible(true) is not skipped by
      /// SetVisible's early return.
      /// </summary>
      private void Awake()
      {
         //Hide all icons and arrows
         foreach (MonsterTypeImage monsterTypeImage in _monsterIcons)
         {
            monsterTypeImage.MonsterImage.SetActive(false);
         }

         _defensePointIcon.SetActive(false);
         _monsterArrow.SetActive(false);
         _defensePointArrow.SetActive(false);
         _lootGoblinArrow.SetActive(false);
      }

      private void BindToTarget(BaseMonster monster)
      {
         // FirstOrDefault gives null when no entry matches. The binding is then abandoned with
         // _targetTransform still null, so the first UpdateIndicator disables the component.
         MonsterTypeImage matchingIcon = _monsterIcons.FirstOrDefault((monsterTypeImage) => monsterTypeImage.MonsterType == monster.Type);
         if (matchingIcon == null)
         {
            Debug.LogErrorFormat("Matching icon for monster type {0} not found in out of screen indicator icons array", monster.Type);
            return;
         }

         _targetMonster = monster;
         SetIndicator(monster.transform, matchingIcon.MonsterImage, _monsterArrow);
      }

      /// <summary>
      /// The checks run in order: BaseMonster first, then a BaseUnit whose type is LootGoblin. Any
      /// other transform, including one with neither component, gets the defense point icon and
      /// arrow.
      /// </summary>
      public void BindToTarget(Transform targetTransform)
      {
         BaseMonster monster = targetTransform.GetComponent<BaseMonster>();
         if (monster != null)
         {
            BindToTarget(monster);
            return;
         }

         BaseUnit baseUnit = targetTransform.GetComponent<BaseUnit>();
         bool isLootGoblin = baseUnit != null && baseUnit.Type == UnitType.LootGoblin;
         if(isLootGoblin)
         {
            // This needs a LootGoblin entry in _monsterIcons, because First throws when none
            // matches. _targetMonster stays null here, so the indicator shows whenever the target
            // is off screen.
            MonsterTypeImage matchingIcon = _monsterIcons.First((monsterTypeImage) => monsterTypeImage.MonsterType == baseUnit.Type);
            SetIndicator(targetTransform, matchingIcon.MonsterImage, _lootGoblinArrow);
            return;
         }

         SetIndicator(targetTransform, _defensePointIcon, _defensePointArrow);
      }

      /// <summary>
      /// Shows the pair at once. The next UpdateIndicator hides it again if the target is already
      /// inside the inset rectangle.
      /// </summary>
      private void SetIndicator(Transform targetTransform, GameObject icon, GameObject currentArrow)
      {
         
         _targetTransform = targetTransform;
         _currentIcon = icon;
         _currentArrow = currentArrow;

         SetVisible(true);
      }

      /// <summary>
      /// Each iteration grows the indicator to maxSize and back, spending half of tweenDuration on
      /// each leg. The defaults take 5 × 0.72 s = 3.6 s.
      /// </summary>
      public void Pulse(int pulseIterations = 5)
      {
         StartCoroutine(PulseTween(pulseIterations));
      }

      private IEnumerator PulseTween(int pulseIterations, float tweenDuration = 0.72f, float maxSize = 1.25f)
      {
         // Captured once, so each tween callback scales from the same base instead of compounding.
         // With maxSize 1.25, a base scale of 1 goes to 1.25 and then back to 1.
         var originalScale = transform.localScale;

         // Zero or negative iterations end the coroutine without scaling anything.
         while(pulseIterations > 0)
         {
            yield return FastTween.Tween(1f, maxSize, tweenDuration / 2f, (scale) =>
            {
               transform.localScale = originalScale * scale;
            });

            yield return FastTween.Tween(maxSize, 1f, tweenDuration / 2f, (scale) =>
            {
               transform.localScale = originalScale * scale;
            });

            pulseIterations--;
         }
      }

      private void Update()
      {
         UpdateIndicator();
      }

      private void UpdateIndicator()
      {
         // A destroyed target compares equal to null in Unity. Disabling the component stops
         // Update, but the indicator object stays until OutOfScreenIndicatorManager destroys it.
         if (_targetTransform == null)
         {
            enabled = false;
            return;
         }

         // Waits while there is no local unit, because SetArrowDirection measures the arrow from
         // that unit's screen position.
         if (PlayerControllerClient.Me == null || PlayerControllerClient.Me.Unit == null)
         {
            return;
         }
         
         // A point behind the camera would project to a mirrored screen position, so it is first
         // moved in front of the camera.
         Vector3 position = TryMovePositionInfrontOfCamera(_targetTransform.position);
         Vector3 targetScreenPosition = CameraManager.instance.GameCamera.WorldToScreenPoint(position);

         // Uses the same inclusive inset bounds as the clamp, so a target anywhere inside the
         // rectangle hides the indicator.
         if (IsInScreen(targetScreenPosition))
         {
            SetVisible(false);
            return;
         }

         // Besides returning the clamped point, this also moves the indicator to it.
         targetScreenPosition = ClampIndicatorPositionToScreen(targetScreenPosition);
         SetArrowDirection(targetScreenPosition);

         HandleIndicatorVisibility();

      }

      /// <summary>
      /// A positive dot product with the camera's forward means the point is in front and is
      /// returned unchanged. Otherwise the result is one unit ahead of the camera plus the offset's
      /// component perpendicular to forward, which keeps the sideways direction. For example, a
      /// camera at the origin facing +z with a target at (3,0,-5) gives (0,0,1)+(3,0,0) = (3,0,1).
      /// A dot product of exactly zero also takes the else branch.
      /// </summary>
      private Vector3 TryMovePositionInfrontOfCamera(Vector3 position)
      {
         Vector3 directionToTargetPosition = position - CameraManager.instance.GameCamera.transform.position;

         if (Vector3.Dot(CameraManager.instance.GameCamera.transform.forward, directionToTargetPosition) > 0f)
         {
            return position;
         }
         else
         {
            return CameraManager.instance.GameCamera.transform.position + CameraManager.instance.GameCamera.transform.forward + Vector3.ProjectOnPlane(directionToTargetPosition, CameraManager.instance.GameCamera.transform.forward);
         }

      }

      /// <summary>
      /// Non-monster targets stay visible whenever they are off screen. Burrowed monsters are
      /// hidden. Otherwise the indicator shows only while CameraManager.IsMonsterInRange returns
      /// false.
      /// </summary>
      private void HandleIndicatorVisibility()
      {
         if (_targetMonster == null)
         {
            SetVisible(true);
            return;
         }

         //If monster is burrowed, we don't want to show indicator.
         if (_targetMonster.IsBurrowed)
         {
            SetVisible(false);
            return;
         }

         bool isInRange = CameraManager.instance.IsMonsterInRange(_targetMonster);
         SetVisible(!isInRange);
      }

      /// <summary>
      /// Points the arrow from the local unit's screen position, not the screen centre, toward the
      /// clamped indicator position.
      /// </summary>
      private void SetArrowDirection(Vector3 targetScreenPosition)
      {
         if (!PlayerControllerClient.Me || !PlayerControllerClient.Me.Unit)
         {
            return;
         }
         
         var armyUnitScreenPosition = CameraManager.instance.GameCamera.WorldToScreenPoint(PlayerControllerClient.Me.Unit.VisualController.VisualTransform.position);
         var dir = targetScreenPosition - armyUnitScreenPosition;
         // Vector3.Angle is unsigned (0 to 180), so the y component of the cross product with
         // Vector3Util.Forward picks the sign of the z rotation.
         var angle = Vector3.Cross(Vector3Util.Forward, dir.normalized).y < 0 ? Vector3.Angle(Vector3Util.Up, dir.normalized) : -Vector3.Angle(Vector3Util.Up, dir.normalized);
         _arrowTransform.localRotation = Quaternion.Euler(0.0f, 0.0f, angle);
      }

      /// <summary>
      /// With a 1920x1080 screen and a ratio of 15, the inset is 162. x is then clamped to [162,
      /// 1758] and y to [162, 918], so (2500, 500) becomes (1758, 500). The clamped pixel position
      /// is assigned directly to transform.position.
      /// </summary>
      private Vector3 ClampIndicatorPositionToScreen(Vector3 targetScreenPosition)
      {
         var screenHeightOffset = Screen.height * _offsetRatio / 100f;
         targetScreenPosition.x = Mathf.Clamp(targetScreenPosition.x, screenHeightOffset, Screen.width - screenHeightOffset);
         targetScreenPosition.y = Mathf.Clamp(targetScreenPosition.y, screenHeightOffset, Screen.height - screenHeightOffset);
         transform.position = targetScreenPosition;

         return targetScreenPosition;
      }

      /// <summary>
      /// The bounds are inclusive and z is ignored. UpdateIndicator has already moved points behind
      /// the camera in front before calling this.
      /// </summary>
      private bool IsInScreen(Vector3 targetScreenPosition)
      {
         var screenHeightOffset = Screen.height * _offsetRatio / 100f;

         return targetScreenPosition.x >= screenHeightOffset && targetScreenPosition.x <= Screen.width - screenHeightOffset && 
                targetScreenPosition.y >= screenHeightOffset && targetScreenPosition.y <= Screen.height - screenHeightOffset;
      }

      /// <summary>
      /// Returns early when the icon is already in the requested state, so the per-frame calls
      /// don't repeat SetActive.
      /// </summary>
      private void SetVisible(bool show)
      {
         if (show == _currentIcon.activeSelf)
            return;
         
         _currentIcon.SetActive(show);
         _currentArrow.SetActive(show);
      }
   }

}
