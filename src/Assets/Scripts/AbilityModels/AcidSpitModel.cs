/*
 * Shows the acid spit visuals: a droplet flying along a curve from the firing point, then an acid
 * pool where it lands. On Awake, both effect containers are detached from this model's hierarchy.
 * ShootDropletDelayed waits, launches the droplet and subscribes to its hit event. OnDropHIt then
 * hides the droplet, places and shows the pool, and starts a coroutine that fires the pool's Out
 * trigger after its lifetime.
 */
using System.Collections;
using Assets.Scripts.FX;
using Assets.Scripts.Utils;
using UnityEngine;

namespace Assets.Scripts.AbilityModels
{
    public class AcidSpitModel : BaseWeaponModel
    {
        [Header("Components")]
        [Tooltip("The flying droplet effect")]
        [SerializeField]
        private GameObject _acidSpitDropletContainer;

        [Tooltip("The acid pool effect")]
        [SerializeField]
        private GameObject _acidPoolContainer;

        [Header("Paramters")]
        [Space]
        [Tooltip("The magnitude of the droplet arch in the shoot out direction")]
        [SerializeField]
        private float _controlPointMagnitude = .8f;

        [Tooltip("The duration of the acid pool effect")]
        [SerializeField]
        private float _acidPoolLifetime = 3f;

        [Tooltip("The radius of the acid pool effect")]
        [SerializeField]
        private float _acidPoolRadius = 7f;

        private AcidDropletController _acidDropletController;
        private Animator _acidPoolAnimator;
        private Vector3 _endPosition;

        private void Awake()
        {
            InitializeAcidSpitDroplet();
            TryInitializeAcidPool();
        }

        /// <summary>
        /// Unparenting means the droplet no longer follows this model's transform. It also means
        /// the droplet is not destroyed with the model, which is why OnDestroy destroys it
        /// explicitly.
        /// </summary>
        private void InitializeAcidSpitDroplet()
        {
            _acidSpitDropletContainer.SetActive(false);
            _acidSpitDropletContainer.transform.SetParent(null);
            _acidDropletController = _acidSpitDropletContainer.GetComponent<AcidDropletController>();
            if (_acidDropletController == null)
            {
                Debug.LogError("Acid Droplet Controller is missing on Acid Spit Model's droplet container");
            }
        }

        /// <summary>
        /// The pool is unparented the same way but left in its current active state; it is
        /// activated only on a hit.
        /// </summary>
        private void TryInitializeAcidPool()
        {
            _acidPoolContainer.transform.SetParent(null);
            _acidPoolAnimator = _acidPoolContainer.GetComponent<Animator>();
            if (_acidPoolAnimator == null)
            {
                Debug.LogError("Animator is missing on Acid Spit Model");
            }
        }

        /// <summary>
        /// For example, with distance 10 and _controlPointMagnitude 0.8, the curve's control point
        /// lies 8 units along FiringPoint.forward from the firing point, shaping the droplet's arc
        /// toward endPosition.
        /// </summary>
        public IEnumerator ShootDropletDelayed(Vector3 endPosition, float distance, float duration, float delay)
        {
            yield return new WaitForSeconds(delay);
            var controlPoint = FiringPoint.position + (FiringPoint.forward * distance * _controlPointMagnitude);
            // Stored so OnDropHIt, which receives no arguments, knows where to place the pool.
            _endPosition = endPosition;

            _acidSpitDropletContainer.SetActive(true);
            _acidDropletController.ShootDroplet(FiringPoint.position, endPosition, controlPoint, duration);
            // Each shot adds one subscription, and OnDropHIt removes it, so each hit is handled
            // once per shot.
            _acidDropletController.DropHit += OnDropHIt;
            _acidPoolContainer.transform.localScale = Vector3Util.One * _acidPoolRadius;
        }

        private void OnDropHIt()
        {
            _acidDropletController.DropHit -= OnDropHIt;
            _acidDropletController.gameObject.SetActive(false);
            // The pool's height is replaced by the shared blob shadow offset, whatever the y of
            // the requested end position.
            _endPosition.y = MonoSingleton<UnitVisualsManager>.instance.BlobShadowYOffset;
            _acidPoolContainer.transform.position = _endPosition;

            _acidPoolContainer.SetActive(true);
            _acidPoolAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.In);
            StartCoroutine(TriggerAcidPoolOutAnimationDelayed());
        }

        private IEnumerator TriggerAcidPoolOutAnimationDelayed()
        {
            yield return new WaitForSeconds(_acidPoolLifetime);
            _acidPoolAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.Out);
        }

        /// <summary>
        /// Unsubscribes so a droplet hit after this model is gone does not call back into it.
        /// </summary>
        private void OnDestroy()
        {
            _acidDropletController.DropHit -= OnDropHIt;
            Destroy(_acidSpitDropletContainer.gameObject);
            Destroy(_acidPoolContainer);
        }
    }
}
