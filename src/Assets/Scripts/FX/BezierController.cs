/*
 * Draws a curved LineRenderer from this object toward a target transform and fades it in and out.
 * Every frame while the renderer is enabled, UpdateLine rebuilds _numberOfNodes points from three
 * values: the origin (this position plus a world offset), an end point that slides from the origin
 * toward the last known target position as _selfToTargetModifier rises, and a forward vector
 * blended toward the target by _targetBias. AnimateOpenCloseLine tweens _selfToTargetModifier
 * between 0 and 1, which both stretches the line and sets its alpha, and it also starts or stops
 * the optional sound loop.
 */
using Assets.Scripts.Abilities.Base;
using Assets.Scripts.Utils;
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
[Beebyte.Obfuscator.Skip]
public class BezierController : MonoBehaviour
{
    public Transform BezierTarget
    {
        get { return _bezierTarget; }
        set { _bezierTarget = value; }
    }

    [SerializeField]
    [Tooltip("How many nodes does the line have")]
    [Range(1, 50)]
    private int _numberOfNodes = 5;
    [SerializeField]
    [Tooltip("How much the line shoots in the forward direction of self")]
    [Range(0.0f, 20.0f)]
    private float _forwardMagnitude = 5f;
    [SerializeField]
    [Range(0f, 3f)]
    [Tooltip("The duration of the line open / line close animation")]
    private float _openCloseAnimationDuration = 0.4f;
    [SerializeField]
    [Range(0f, 30f)]
    [Tooltip("Y offset to apply to the line's end position")]
    private float _targetYOffset = 1.5f;
    [SerializeField]
    [Tooltip("A world space vector offsetting the origin point of the line")]
    private Vector3 _worldSpaceOriginOffset = new Vector3(0f, 0f, -2f);
    [SerializeField]
    [Tooltip("Modifies the shootout direction of the line. 0 -> self forward, 1 -> direction to target")]
    [Range(0.0f, 1.0f)]
    private float _targetBias;

    private LineRenderer _lineRenderer;
    private AbilitySoundHandler _soundHandler;
    private Transform _bezierTarget;
    /// <summary>
    /// How open the line is, from 0 (closed) to 1 (open). Only AnimateOpenCloseLine writes it, and
    /// UpdateLine reads it each frame for the end point and the alpha.
    /// </summary>
    private float _selfToTargetModifier;
    private Coroutine _targetModifyCoroutine;
    /// <summary>
    /// Kept across frames so the line still has an end point after the target is cleared or
    /// destroyed.
    /// </summary>
    private Vector3 _lastBezierTargetPosition;
    private Color _originalStartColor;
    private Color _originalEndColor;

    private void Awake()
    {
        _lineRenderer = GetComponent<LineRenderer>();
        _soundHandler = GetComponent<AbilitySoundHandler>();
        _originalStartColor = _lineRenderer.startColor;
        _originalEndColor = _lineRenderer.endColor;
    }

    private void Update()
    {
        UpdateLine();
    }

    private void UpdateLine()
    {
        // While the line is closing, the renderer stays enabled until the tween ends, so the
        // fade-out is still drawn.
        if (!_lineRenderer.enabled)
            return;

        if (_bezierTarget != null)
            _lastBezierTargetPosition = _bezierTarget.position;

        _lineRenderer.positionCount = _numberOfNodes;
        Vector3 p0 = transform.position + _worldSpaceOriginOffset;
        // At modifier 0 the end point sits on the origin (raised by _targetYOffset), and at 0.5 it
        // is halfway to the target.
        Vector3 p1 = Vector3.Lerp(p0, _lastBezierTargetPosition, _selfToTargetModifier);
        p1.y += _targetYOffset;
        Vector3 p2 = (Vector3.Lerp(transform.forward, Vector3.Normalize(_lastBezierTargetPosition - p0), _targetBias) * _forwardMagnitude);
        for (int i = 0; i < _numberOfNodes; i++)
        {
            float t = (float)i / (float)_numberOfNodes;

            Vector3 position;
            position.x = Degree2Bezier(p0.x, p2.x, p1.x, t);
            position.y = Degree2Bezier(p0.y, p2.y, p1.y, t);
            position.z = Degree2Bezier(p0.z, p2.z, p1.z, t);
            _lineRenderer.SetPosition(i, position);
        }

        Color startColor = _originalStartColor;
        // Cubing keeps the line faint until it is nearly open: a modifier of 0.5 gives an alpha of
        // 0.125.
        startColor.a = Mathf.Pow(_selfToTargetModifier, 3);
        _lineRenderer.startColor = startColor;

        Color endColor = _originalEndColor;
        endColor.a = Mathf.Pow(_selfToTargetModifier, 3);
        _lineRenderer.endColor = endColor;
    }

    private float Degree2Bezier(float p0, float p1, float p2, float t)
    {
        return p0 + (Mathf.Pow(1f - t, 2) + 2f * (1f - t) * t * p1 + Mathf.Pow(t, 2) * (p2 - p0));
    }

    public void AnimateOpenCloseLine(bool open)
    {
        // Stops any running tween so that two tweens never write _selfToTargetModifier at the same
        // time.
        if (_targetModifyCoroutine != null)
            StopCoroutine(_targetModifyCoroutine);
        if (_soundHandler!=null)
        {
            if (open)
                _soundHandler.StartLoopSequence();
            else
                _soundHandler.StopLoopSequence();

        }
        // Unity can't start coroutines on an inactive GameObject, so the final state is applied at
        // once.
        if (!gameObject.activeInHierarchy)
        {
            _selfToTargetModifier = !open ? 0f : 1f;
            _lineRenderer.enabled = open;
            return;
        }

        // Enabling the renderer before an opening tween lets the fade-in be drawn. A closing line
        // is disabled only in the last lambda given to the tween.
        if (open)
            _lineRenderer.enabled = true;
        _targetModifyCoroutine = StartCoroutine(FastTween.Tween(_selfToTargetModifier, !open ? 0 : 1, _openCloseAnimationDuration,
            f => { _selfToTargetModifier = f; },
            TweenEases.EaseType.easeInOutCubic,
            () =>
            {
                _lineRenderer.enabled = open;
            })
        );
    }
}
