/*
 * Fits a singleton wall object to a bounds box. Assigning WallsBounds widens the box on X by the
 * padding on each side, then moves the transform to the box center and scales it to the box's X
 * and Z with a fixed height.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Utils;
using UnityEngine;

public class WallsController : MonoSingleton<WallsController>
{
    private Bounds _wallsBounds;

    [SerializeField]
    private float _wallsHeight = 15f;

    [SerializeField]
    private float _wallsXPadding = 15f;

    public Bounds WallsBounds
    {
        get
        {
            return _wallsBounds;
        }
        set
        {
            // Only X grows, by twice the padding: a 100-wide box with 15 padding becomes 130 wide,
            // while Y, Z and the center stay the same.
            _wallsBounds = new Bounds(value.center, value.size + new Vector3(_wallsXPadding * 2, 0, 0));
            SetWallsDimensions();
        }
    }

    protected override void InternalInit()
    {
    }

    protected override void InternalOnDestroy()
    {
    }

    private void SetWallsDimensions()
    {
        transform.position = WallsBounds.center;
        transform.localScale = new Vector3(WallsBounds.size.x, _wallsHeight, WallsBounds.size.z);
    }

}
