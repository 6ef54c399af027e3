/*
 * Street prop that rests as a kinematic trigger until a monster touches it, then turns into a
 * dynamic physics body and is knocked away. Awake sets up the resting state only when both a
 * Rigidbody and a BoxCollider are present. Animate makes a one-time switch: it moves the object to
 * another layer, removes the blob shadow and listed objects, and applies a push. OnTriggerEnter
 * works out the push direction from the monster's position.
 */
using Assets.Scripts.Interfaces;
using UnityEngine;

namespace Assets.Scripts.LevelDesign
{
    public class CityProp : MonoBehaviour, IResource<CityPropType>
    {
        private const int PRE_COLLISION_LAYER = 27;
        private const int POST_COLLISION_LAYER = 31;

        [SerializeField]
        private CityPropType _type;
        [SerializeField]
        private GameObject _blobShadow;

        [Tooltip("The amount of force to apply upon monster collision with the prop")] 
        [Range(0f, 10000f)] 
        [SerializeField] 
        private float _forceStrength = 2500f;

        [Tooltip("Objects to destroy once the prop is being animated")]
        [SerializeField]
        private GameObject[] _destroyOnAnimate;

        /// <summary>
        /// Set once Animate runs, so later hits and triggers are ignored.
        /// </summary>
        private bool _collided;
        private Rigidbody _rigidbody;
        private BoxCollider _boxCollider;

        public CityPropType Type
        {
            get { return _type; }
        }

        private void Awake()
        {
            _rigidbody = GetComponent<Rigidbody>();
            _boxCollider = GetComponent<BoxCollider>();

            // Props lacking either physics component are left as they are, and Animate also does
            // nothing for them.
            if (_rigidbody == null || _boxCollider == null)
            {
                return;
            }

            InitializeRigidbody();
        }

        private void InitializeRigidbody()
        {
            gameObject.layer = PRE_COLLISION_LAYER;

            _rigidbody.isKinematic = true;
            _boxCollider.isTrigger = true;
        }

        public void Animate(Vector3 hitDirection)
        {
            if (_rigidbody == null || _boxCollider == null || _collided)
            {
                return;
            }

            _collided = true;

            gameObject.layer = POST_COLLISION_LAYER; 

            // With the trigger off, the box collides solidly once the body becomes dynamic.
            _rigidbody.isKinematic = false;
            _boxCollider.isTrigger = false;

            if (_blobShadow != null)
            {
                Destroy(_blobShadow);
            }

            foreach (GameObject g in _destroyOnAnimate)
            {
                Destroy(g);
            }

            _rigidbody.AddForce(hitDirection * _forceStrength);
        }

        private void OnTriggerEnter(Collider other)
        {
            // Only objects carrying a BaseMonster component knock the prop over.
            if (_collided || !other.GetComponent<BaseMonster>())
            {
                return;
            }

            var direction = (transform.position - other.transform.position).normalized;

            // Dropping y keeps the push horizontal, but the vector is not renormalized: a
            // direction of (0.6, 0.8, 0) becomes (0.6, 0, 0), giving a force of 1500 at the
            // default strength of 2500.
            var flattenedDirection = new Vector3(direction.x, 0, direction.z);

            Animate(flattenedDirection);
        }

        private void PostMonsterCollision()
        {
            _rigidbody.isKinematic = true;

            Destroy(_rigidbody);
            Destroy(_boxCollider);
        }
    }
}
