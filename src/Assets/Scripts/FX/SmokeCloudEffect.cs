/*
 * Fades a smoke particle burst. Awake and each Play record the start time and re-enable the
 * component. Update then lowers the emission rate linearly from the maximum to zero over the
 * configured duration, and stops changing it once that time has passed.
 */
using UnityEngine;

namespace Assets.Scripts.FX
{
	public class SmokeCloudEffect : BaseEffect
	{
		[SerializeField, Range(1, 15), Tooltip("Time takes to smoke cloud spread away")]
		private float _smokeCloudDuration;
		[SerializeField, Tooltip("Smoke cloud partucle system")]
		private ParticleSystem _smokeCloudParticleSystem;
		[SerializeField, Tooltip("Fallout curve of the cloud effect")]
		private AnimationCurve _falloutCurve;
		[SerializeField, Tooltip("Maximum cloud particles amount to emit initially")]
		private float _maxSmokeParticleRate;

		private float _initialTime;

		#region Unity callbacks
		protected override void Awake ()
		{
			base.Awake();
			ResetEffectState();
		}

		public override void Play ()
		{
			base.Play();
			ResetEffectState();
		}

		protected void Update()
		{
			// Example: with a duration of 5 and a maximum rate of 100, two seconds after a reset
			// the normalized time is 0.4 and the rate is set to 60.
			float normalizedTime = (Time.time - _initialTime) / _smokeCloudDuration;

			if (normalizedTime > 1)
			{
				return;
			}

			float currentRateOverTime = Mathf.Lerp(_maxSmokeParticleRate, 0, normalizedTime);

			ParticleSystem.EmissionModule emmisionModule = _smokeCloudParticleSystem.emission;
			emmisionModule.rateOverTime = new ParticleSystem.MinMaxCurve(currentRateOverTime);
		}
		#endregion

		private void ResetEffectState()
		{
			_initialTime = Time.time;

			_followTransform = null;
			_shouldFollowTransform = false;

			enabled = true;
		}
	}
}
