/*
 * Bobs the object vertically around its starting local position, looping over _animationDuration
 * seconds. At each point of the loop, the curve is sampled at the fraction of the loop elapsed and
 * the result is scaled by _bounceAmplitude.
 */
using UnityEngine;

public class BounceAnimationController : MonoBehaviour
{
  [Tooltip("The animation curve of this bounce animation")]
  [SerializeField] private AnimationCurve _animationCurve;
  [Tooltip("The time of a single animation loop")]
  [SerializeField] private float _animationDuration;
  [SerializeField, Tooltip("The strength of the bounce (max value)")] private float _bounceAmplitude;
  
  private Vector3 _initialLocalPosition;
  private float _animationTimer;
  
  private void Awake()
  {
    // A zero duration would divide by zero in Update, so the component removes itself instead.
    if (_animationDuration == 0)
    {
      Debug.LogWarning($"AnimationDuration is 0f, cannot play animation, destroying");
      Destroy(this);
      return;
    }
    
    _initialLocalPosition = transform.localPosition;
    _animationTimer = _animationDuration;
  }

  private void Update()
  {
    UpdateTimer();
    
    // The timer counts down, so this fraction rises from 0 to 1 over a loop; for example, a
    // duration of 2 with 1.5 remaining samples the curve at 0.25.
    var percentX = (_animationDuration - _animationTimer) / _animationDuration;
    var yMultiplier = _animationCurve.Evaluate(percentX); 
    var yLocalPosition = yMultiplier * _bounceAmplitude;
    
    transform.localPosition = new Vector3(_initialLocalPosition.x, 
        _initialLocalPosition.y + yLocalPosition, _initialLocalPosition.z);
  }

  private void UpdateTimer()
  {
    _animationTimer -= Time.deltaTime;

    if (_animationTimer <= 0)
    {
      // Adding the duration back instead of resetting to it keeps the overshoot, so loops stay in
      // step with the frame time.
      _animationTimer += _animationDuration;
    }
  }
}
