using Assets.Scripts.Managers;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Utils;
using Assets.Scripts.Abilities;
using Beebyte.Obfuscator;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;



[NoNeedToSkip]
// ReSharper disable once CheckNamespace
public class ArtilleryCrosshair : MonoBehaviour
{
	/// <summary>
	/// Fixed Y height that ClampPositionToWorldBounds always applies.
	/// </summary>
	private const float Y_POSITION_OFFSET = 0.22f;

	#region Inspector Fields

	[SerializeField]
	private GameObject _markerObject;

	[SerializeField]
	private Text _distanceText;

	[SerializeField]
	private float _movementSpeed = 10f;

	#endregion

	#region Private Members

	private ArtilleryProjectileWeapon _weapon;
	private Bounds _worldBounds;
	private BaseUnit _owner;
	private bool _isInit;

    #endregion

    #region Public Properties

    /// <summary>
    /// Crosshair of the local player's unit. It is cleared in OnDestroy.
    /// </summary>
    public static ArtilleryCrosshair MyCrosshair;

	#endregion

	#region Public Functions

	/// <summary>
	/// Returns the travel time of a projectile according to all critical variables
	/// </summary>
	/// <param name="startPosition">The position where the projectile came from</param>
	/// <param name="endPosition">The position where the projectile ends</param>
	/// <param name="fireSpeed">The travel speed of the projectile</param>
	/// <param name="minimumFireTimeOfTravel">A number that we wish to add to every projectile (so that travel time is never too short)</param>
	/// <returns>The travel time of the projectile</returns>
	public static float GetProjectileTravelTime(Vector3 startPosition, Vector3 endPosition, float fireSpeed, float minimumFireTimeOfTravel)
	{
		// Travel time is distance / speed + minimum. For example, distance 30 at speed 15 plus 0.5
		// gives 2.5 s. A fireSpeed of zero gives infinity, or NaN when the distance is also zero.
		return (Vector3.Distance(endPosition, startPosition) / fireSpeed) + minimumFireTimeOfTravel;
	}

	/// <summary>
	/// A null owner is ignored. Each activation moves the crosshair 10 units ahead of the owner.
	/// The one-time setup below runs only on the first activation, so later calls keep the first
	/// owner and weapon.
	/// </summary>
	public void SetActive(BaseUnit owner, bool isActive, ArtilleryProjectileWeapon weapon)
	{
        if (owner == null)
            return;
	    
	    if (!isActive)
		{
			gameObject.SetActive(false);
			return;
		}

	  
        transform.position = owner.transform.position + owner.transform.forward * 10;

        gameObject.SetActive(true);

		if (_isInit)
		{
            gameObject.SetActive(true);

            return;
        }

	    _owner = owner;
		_weapon = weapon;

		var isMyUnit = owner.IsMine;
		_markerObject.SetActive(isMyUnit);

		// The crosshair is detached and reset so it moves in world space, independent of the
		// owner's transform.
		transform.SetParent(null);
		transform.rotation = Quaternion.identity;
		transform.localScale = Vector3Util.One;
		
		NetworkedSegmentManager.GameBoundsChanged += OnGameBoundsChanged;
		// Applies the current bounds now so the crosshair starts clamped.
		OnGameBoundsChanged(WallsController.instance.WallsBounds);

		if (isMyUnit)
		{
			MyCrosshair = this;

			if (owner.VisualController.WorldUiController != null)
			{
				owner.VisualController.WorldUiController.BindToLocalUnit(owner, true);
			}
		}

		_isInit = true;
	}

	/// <summary>
	/// Occurs when the game world bounds change, makes sure the crosshair is always within bounds
	/// </summary>
	/// <param name="bounds">new world bounds</param>
	private void OnGameBoundsChanged(Bounds bounds)
	{
		// The bounds come from WallsController rather than from the argument.
		_worldBounds = WallsController.instance.WallsBounds;

        // Angle 90 is not the short.MaxValue no-input marker, so Move runs and re-clamps the
        // current position.
        var emptyCommand = new PlayerInputCommandInput
        {
            MovementAngle = 90,
        };
		Move(emptyCommand);
	}

	/// <summary>
	/// Move the artillery crosshair
	/// </summary>
	/// <param name="input">the player's movement input</param>
	public void Move(PlayerInputCommandInput input)
	{
		// short.MaxValue as the angle means no input. Nothing moves before SetActive has set an
		// owner.
		if (_owner == null || input.MovementAngle == short.MaxValue)
		{
			return;
		}

		// calculate the new position using the base unit's speed
		var endPosition = ClampPositionToWorldBounds(transform.position + (input.MovementDirection * input.ClientOnlyMovementMagnitude * _movementSpeed * WelrenexNetworkManager.NetworkDeltaTime));

		// if the unit's weapon has a max travel distance, we should respect it when moving the crosshair
		if (_weapon != null && _weapon.MaxDistance > 0f)
		{
			// The range limit is measured from the owner. For example, a point 40 away with
			// MaxDistance 25 ends up 25 away in the same direction.
			var direction = endPosition - _owner.transform.position;
			transform.position = _owner.transform.position + Vector3.ClampMagnitude(direction, _weapon.MaxDistance);
		}
		else
		{
			transform.position = endPosition;
		}

		if (_weapon != null && _owner.IsMine && _distanceText != null)
		{
			// The label shows travel time in seconds with two decimals, not a distance.
			var distance = CurrentProjectileTravelTime();
			_distanceText.text = $"{distance.ToString("N2")}s";
		}
	}

	/// <summary>
	/// Moves the artillery crosshair to the closest monster
	/// </summary>
	public void MoveToClosestMonster()
	{
        // get closest monster
		var closestPlayerUnit = MonsterSpawnManager.GetClosestMonster(_owner.transform.position);

	    // With no monster found, the crosshair stays where it is. Otherwise the result is not
	    // clamped to the world bounds or set to Y_POSITION_OFFSET.
	    if (closestPlayerUnit == null)
            return;

		// find the direction from the owner to the monster
		var monsterOffsetOutThus = closestPlayerUnit.transform.position;
		var directionFromOwnerToMonster = monsterOffsetOutThus - _owner.transform.position;

        // Clamp the crosshair to the max weapon projectile distance 
        transform.position = _weapon != null && _weapon.MaxDistance > 0f && directionFromOwnerToMonster.magnitude > _weapon.MaxDistance ?
            _owner.transform.position + directionFromOwnerToMonster.normalized * _weapon.MaxDistance :
            _owner.transform.position + directionFromOwnerToMonster;
    }

    /// <summary>
    /// Calculates the projectile travel time from the artillery unit to the crosshair
    /// </summary>
    public float CurrentProjectileTravelTime()
	{
		// Requires both an owner and a weapon to be set.
		return GetProjectileTravelTime(_owner.transform.position, transform.position, _weapon.FireSpeed, _weapon.MinimumFireTimeOfTravel);
	}

	/// <summary>
	/// Clamps a position to the world bounds
	/// </summary>
	/// <param name="position">a position to clamp</param>
	/// <returns>a position clamped to the world bounds</returns>
	public Vector3 ClampPositionToWorldBounds(Vector3 position)
	{
	  // Only X and Z are clamped. Y is always Y_POSITION_OFFSET.
	  return new Vector3(GetClampedAxis(position, 0), Y_POSITION_OFFSET, GetClampedAxis(position, 2));
	}
    #endregion

    /// <summary>
    /// Axis 0 is x and 2 is z, read through the Vector3 indexer.
    /// </summary>
    private float GetClampedAxis(Vector3 position, int axis)
    {
        return Mathf.Clamp(position[axis], _worldBounds.min[axis], _worldBounds.max[axis]);
    }

    #region Unity Functions
	private void OnDestroy()
	{
		// Unsubscribing is harmless even if this crosshair never subscribed.
		NetworkedSegmentManager.GameBoundsChanged -= OnGameBoundsChanged;

		if (this == MyCrosshair)
		{
			MyCrosshair = null;
		}
	}

	#endregion
}
