/*
 * Rotates a target around Y from horizontal mouse drags that begin on this object. While dragging,
 * the target follows the mouse; on release it coasts with a velocity built from the last few frame
 * deltas, which friction reduces. When idle it keeps turning slowly in the last swipe direction.
 * Update routes press, release and idle frames, then TryDrag applies either drag motion or
 * coasting velocity.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Linq;

namespace Assets.Scripts.UI
{
    // ReSharper disable once CheckNamespace
    public class SwipeRotator : MonoBehaviour
    {
        [Tooltip("Target that will be rotated")] [SerializeField]
        private Transform _target;

        [SerializeField] [Range(1, 50)] [Tooltip("The speed in which to rotate the model on swipe")]
        private float _rotationSpeed = 20.0f;
        [Range(0.1f, 20.0f)] [Tooltip("The amount of friction to apply on remaining swipe velocity")] [SerializeField]
        private float _friction = 1f;
        [Range(1, 15)] [Tooltip("How many frames on swipe release to calculate average for velocity")] [SerializeField]
        private int _velocityFrameCount = 5;

        private Vector3 _rotationVector3;
        private bool _isDragging;
        private Vector3 _previousPosition;
        private float _velocity;
        private float[] _lastDeltas;
        private int _frameIndex;
        private float _direction;

        // ReSharper disable once UnusedMember.Local
        public void Start()
        {
            // The ring buffer of per-frame deltas, sized from the frame count at which _frameIndex
            // wraps.
            _lastDeltas = new float[_velocityFrameCount];
            _rotationVector3 = new Vector3(0, _rotationSpeed, 0);
            _direction = 1;
        }

        public void Update()
        {
            if (Input.GetMouseButtonDown(0))
            {
                TryStartDragging();
            }
            else if (Input.GetMouseButtonUp(0))
            {
                TryStopDragging();
            }
            else if(!_isDragging)
            {
                // The idle spin runs only in frames with no press or release, and it adds to any
                // remaining coasting velocity.
                _target.Rotate(_direction * _rotationVector3 * Time.deltaTime);
            }
            
            TryDrag();
        }

        private void TryDrag()
        {
            if (!_isDragging)
            {
                TryHandleVelocity();
                return;
            }

            // Moving the mouse left gives a positive delta: from x 300 to 280 the delta is 20, and
            // the target turns 20 * _rotationSpeed * deltaTime degrees.
            var delta = _previousPosition.x - Input.mousePosition.x;
            _previousPosition = Input.mousePosition;

            // A zero delta counts as -1, so a still mouse sets the idle spin to the negative
            // direction.
            _direction = delta > 0 ? 1 : -1;
            _target.Rotate(0, delta * _rotationSpeed * Time.deltaTime, 0);

            _lastDeltas[_frameIndex] = delta;
            _frameIndex++;
            if (_frameIndex >= _velocityFrameCount)
            {
                _frameIndex = 0;
            }
        }

        private void TryHandleVelocity()
        {
            if (Mathf.Abs(_velocity) <= 0f)
            {
                return;
            }

            // Each frame removes friction * deltaTime of the velocity, so it shrinks
            // geometrically, by about 1/60 per frame at friction 1 and 60 fps.
            _velocity -= _velocity * _friction * Time.deltaTime;
            _target.Rotate(0f, _velocity * _rotationSpeed * Time.deltaTime, 0f);
        }

        private void TryStopDragging()
        {
            _isDragging = false;

            // Five stored deltas of 4 sum to 20, giving 20 * 20 * deltaTime; the buffer is then
            // cleared so old swipes do not feed the next release.
            _velocity = _lastDeltas.Sum() * _rotationSpeed * Time.deltaTime;
            for (var i = 0; i < _velocityFrameCount; i++)
            {
                _lastDeltas[i] = 0f;
            }
        }

        private void TryStartDragging()
        {
            // Dragging starts only when the EventSystem's selected object is this GameObject, so
            // presses elsewhere are ignored.
            if (EventSystem.current == null ||
                EventSystem.current.currentSelectedGameObject == null ||
                !ReferenceEquals(EventSystem.current.currentSelectedGameObject.gameObject, gameObject))
            {
                return;
            }

            _isDragging = true;
            _previousPosition = Input.mousePosition;
        }
    }
}
