/*
 * Adds a client-side fade-out to LimitedLifetime: while the server's timer counts down the
 * lifetime, each client fires the animator's Out trigger early enough for the out animation to
 * finish as the lifetime ends.
 */
using System.Collections;
using Assets.Scripts.Utils;
using UnityEngine;

namespace Assets.Scripts.Damage
{
    /// <summary>
    /// Will trigger "Out" on the provided animator with the provided delay before its destruction after its lifetime is up
    /// </summary>
    public class LimitedLifetimeAnimated : LimitedLifetime
    {
        [Tooltip("The object's animator. used to trigger end of lifetime animation")]
        [SerializeField] 
        private Animator _animator;

        [Range(0, 5)] 
        [Tooltip("The duration of the out animation")]
        [SerializeField] 
        private float _timeoutAnimationDuration;

        protected override void Start()
        {
            base.Start();
            if (!WelrenexNetworkManager.IsClient || _animator == null)
                return;

            // Lifetime 5 and duration 1 give a delay of 4, so Out fires one second before the
            // server kills or destroys the object.
            StartCoroutine(TriggerOutAnimation(Lifetime - _timeoutAnimationDuration));
        }

        private IEnumerator TriggerOutAnimation(float delay)
        {
            yield return new WaitForSeconds(delay);
            _animator.TrySetTrigger(AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.Out]);
        }
    }
}
