/*
 * Draws a laser beam each frame from this transform along its forward axis. The beam ends at the
 * first raycast hit, or at the full range when nothing is hit. The line renderer gets both end
 * points, the material texture scrolls with beam length, and a point marker sits at the end facing
 * along the beam.
 */
using UnityEngine;

/// <summary>
/// Laser pointer effect
/// </summary>
[RequireComponent(typeof(LineRenderer))]
public class LaserPointer : MonoBehaviour
{
    #region Fields And Properties

    private const float DEFAULT_LASER_MAX_RANGE = 1000;

    private LineRenderer _lineRenderer;
    private Material _material;

    [SerializeField]
    private Transform _laserPoint;
    [SerializeField]
    private float _offsetMultiplier = 0.1f;

    /// <summary>
    /// Stays null until Init is called, and Update then uses the default range of 1000.
    /// </summary>
    private float? _range;

    #endregion Fields And Properties

    #region Unity Methods

    private void Awake()
    {
        _lineRenderer = GetComponent<LineRenderer>();
        // Reading material gives this renderer its own instance, so the texture offset changes do
        // not reach other renderers.
        _material = _lineRenderer.material;
    }

    #endregion Unity Methods

    #region API

    public void Init(float range)
    {
        _range = range;
    }

    #endregion API

    #region Internal Methods

    private void Update()
    {
        float range = _range ?? DEFAULT_LASER_MAX_RANGE;

        RaycastHit objectHit;
        Vector3 hitPoint;
        if (Physics.Raycast(transform.position, transform.forward, out objectHit, range, 587858176))
        {
            hitPoint = objectHit.point;
        }
        else
        {
            hitPoint = transform.position + transform.forward * range;
        }

        _lineRenderer.SetPosition(0, transform.position);
        _lineRenderer.SetPosition(1, hitPoint);

        Vector3 toHitPoint = hitPoint - transform.position;
        // Example: a 20 unit beam with the default multiplier of 0.1 gives a horizontal texture
        // offset of 2.
        _material.mainTextureOffset = new Vector2(toHitPoint.magnitude * _offsetMultiplier, 1f);
        _laserPoint.position = hitPoint;
        _laserPoint.forward = toHitPoint.normalized;
    }

    #endregion Internal Methods
}
