/*
 * Extends the monster model with three inspector-assigned references: a transform used to scale
 * the flame breath effect, plus right and left swipe effect objects. Each is exposed through a
 * read-only property, and nothing here enables, scales or changes them, so the code that reads the
 * properties decides how they are used.
 */
namespace Assets.Scripts.Units
{
    using UnityEngine;

    public class BruiserModel : MonsterModel
    {
        [SerializeField]
        [Tooltip("The transform used to scale the flame breath effect")]
        private Transform _flameBreathTransform;

        [Tooltip("The right side swipe effect gameobject to enable on state enter")]
        [SerializeField]
        private GameObject _swipeEffectRightGameobject;


        [Tooltip("The left side swipe effect gameobject to enable on state enter")]
        [SerializeField]
        private GameObject _swipeEffectLeftGameobject;

        public GameObject SwipeEffectRightGameobject
        {
            get
            {
                return _swipeEffectRightGameobject;
            }
        }

        public GameObject SwipeEffectLeftGameobject
        {
            get
            {
                return _swipeEffectLeftGameobject;
            }
        }

        public Transform FlameBreathTransform
        {
            get
            {
                return _flameBreathTransform;
            }
        }
    }
}
