/*
 * Switches a ground unit between grounded and airborne states. SetAirborne changes the unit's
 * layer, moves it to a nearby collision-free spot on landing, raises or lowers the visual model on
 * clients, and toggles a child aircraft movement controller. On the server it also adds or removes
 * the Airborne unit state and can schedule an automatic landing. Awake removes this component
 * unless it sits on a BaseUnit that has a Damageable and is not of an air unit type, and it
 * subscribes to Died so that a killed unit is put back on the ground.
 */
using Assets.Scripts.FX;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using Beebyte.Obfuscator;
using System.Collections;
using static Assets.Scripts.Utils.TweenEases;
using UnityEngine;

namespace Assets.Scripts.Units
{
    /// <summary>
    /// An airborne handler class for units
    /// </summary>
    [NoNeedToSkip]
    public class AirborneHandler : MonoBehaviour
    {
        #region Inspector Fields

        [Tooltip("The height the model of the unit should raise to when airborne (VISUAL ONLY)")]
        [SerializeField, Range(1f, 10f)]
        private float _flightHeight = 9f;

        [Tooltip("The time it takes for the unit animation to fly up/down (VISUAL ONLY)")]
        [SerializeField, Range(0f, 2f)]
        private float _airborneAnimationChangeTime = 0.3f;

        [Tooltip("The easing type to use on the ascension / descension animation")]
	    [SerializeField]
	    private EaseType _elevationEaseType = EaseType.easeInOutCubic;

	    #endregion

	    #region Internal Members

        private BaseUnit _unit;
        private BaseAircraftMovementController _baseAircraftMovementController;

        #endregion

        #region Public Properties

        public bool IsAirborne { get; private set; }

        #endregion

        #region Unity Functions

        private void Awake()
        {
            _unit = GetComponent<BaseUnit>();
            if (_unit == null)
            {
                Debug.LogError($"AirborneHandler on non base unit gameobject {gameObject.name}!", gameObject);
                Destroy(this);
                return;
            }

            if (_unit.Damageable == null)
            {
                Debug.LogError($"AirborneHandler on base unit with no damageable {gameObject.name}!", gameObject);
                Destroy(this);
                return;
            }

            if (_unit.Type.IsAirUnitType())
            {
                Debug.LogError($"AirborneHandler on air unit gameobject {_unit.name}!", gameObject);
                Destroy(this);
                return;
            }

            // May be null; SetAirborne checks for this before toggling it.
            _baseAircraftMovementController = GetComponentInChildren<BaseAircraftMovementController>();

            _unit.Damageable.Died += DamageableOnDied;
        }

        #endregion

        #region Air Unit Functions

        /// <summary>
        /// Passing isClient as the animate flag makes no difference on a server-only instance,
        /// because the animation branch runs only when isClient is true.
        /// </summary>
        private void DamageableOnDied(Damageable damageable)
        {
            //being killed must put us back on the ground
            SetAirborne(false, _unit.isClient);
        }

        /// <summary>
        /// Sets whether the unit is airborne
        /// </summary>
        /// <param name="isAirborne">unit should be airborne</param>
        /// <param name="animate">animate the unit to / from air. Useful to set false for initial state of the unit</param>
        public void SetAirborne(bool isAirborne, bool animate, float autoShutdownTime = 0f)
        {
            // A repeated state returns here, so an autoShutdownTime passed along with a repeated
            // true is ignored and an existing timer is not reset.
            if (isAirborne == IsAirborne)
            {
                return;
            }

            IsAirborne = isAirborne;

            // Two fixed layer numbers, one for each state, are set before any other step.
            gameObject.layer = !IsAirborne ? 9 : 13;

            //when landing, move us to the nearest collision free spot on the ground
            if (!isAirborne && _unit.MovementController.CharacterController != null)
            {
                // The capsule uses the character controller's height and radius, together with a
                // fixed numeric argument and a fixed mask that are passed through to
                // PhysicsCastingUtil; units without a CharacterController keep their position.
                _unit.transform.position = PhysicsCastingUtil.FindNearestCollisionFreeCapsuleCast(_unit.transform.position,
                    _unit.MovementController.CharacterController.height,
                    _unit.MovementController.CharacterController.radius, 6,
                    573050880);
            }

            if (_unit.isClient)
            {
                if (animate)
                {
                    StartCoroutine(PlayAirborneAnimation(isAirborne));
                }
                else
                {
                    // Without animation, the model snaps straight to height 0 or to _flightHeight.
                    AirborneAnimationHeightChanged(!isAirborne ? 0f : _flightHeight);
                }
            }

            if (_baseAircraftMovementController != null)
            {
                _baseAircraftMovementController.enabled = isAirborne;
            }

            if (_unit.isServer)
            {
                if (isAirborne)
                {
                    if (autoShutdownTime > 0f)
                    {
                        // CancelInvoke drops any earlier pending AutoShutdown before a new one is
                        // scheduled. For example, an autoShutdownTime of 5 lands the unit with
                        // animation 5 seconds later, while 0 sets no timer and the unit stays
                        // airborne until told otherwise.
                        CancelInvoke();
                        Invoke(nameof(AutoShutdown), autoShutdownTime);
                    }

                    //apply an airborne state indicating this unit is airborne
                    _unit.StatesHandler.AddUnitState(UnitStateType.Airborne, null);
                }
                else
                {
                    // Landing clears any pending AutoShutdown before the Airborne state is
                    // removed.
                    CancelInvoke();
                    _unit.StatesHandler.RemoveUnitState(UnitStateType.Airborne, null);

                }
            }
        }

        /// <summary>
        /// Invoked on the server; it lands with animate true, which only takes effect when this
        /// instance is also a client.
        /// </summary>
        private void AutoShutdown()
        {
            SetAirborne(false, true);
        }

	    /// <summary>
	    /// A coroutine playing the fly up / down animation for the unit
	    /// </summary>
	    /// <param name="isAirborne"> are we flying up or down </param>
	    /// <returns> Iterator</returns>
	    private IEnumerator PlayAirborneAnimation(bool isAirborne)
		{
            // Without a model there is nothing to move, so the animation is skipped.
            if (_unit.VisualController.Model == null)
				yield break;
			
			// The tween starts from the model's current height rather than from a fixed value.
			var startPosition = _unit.VisualController.Model.position.y;
			var targetPosition = !isAirborne? 0f: _flightHeight;
			
			// Tweens the height over _airborneAnimationChangeTime seconds and passes each value to
			// AirborneAnimationHeightChanged; with the defaults this goes from 0 to 9 over 0.3
			// seconds.
			yield return FastTween.Tween(startPosition, targetPosition, _airborneAnimationChangeTime, AirborneAnimationHeightChanged, _elevationEaseType);
		}

		private void AirborneAnimationHeightChanged(float newHeight)
		{
			// Keeps the unit's x and z and sets y to the given world height, which is an absolute
			// value rather than an offset above the unit.
			var newPosition = _unit.transform.position;
			newPosition.y = newHeight;
            _unit.VisualController.Model.position = newPosition;
		}

        #endregion
    }
}
