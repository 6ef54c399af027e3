/*
 * Plays a hit effect whose amount of blood grows with damage. EmitBlood turns damage into a
 * randomized drop count and faces the effect along the hit normal. It then starts a coroutine that
 * spreads the drops over several bursts and plays the optional bang, ring and spark systems at
 * once.
 */
using System.Collections;
using UnityEngine;

public class MonsterBlood : MonoBehaviour
{
	[Tooltip("The main particle system for the blood emission effect")]
	[SerializeField]
	private ParticleSystem _bloodSplatterParticleSystem;

	[Tooltip("The cartoon bang particle system for the hit effect")]
	[SerializeField]
	private ParticleSystem _cartoonBangParticleSystem;

	[Tooltip("The impact rings particle system for the hit effect")]
	[SerializeField]
	private ParticleSystem _impactRingsParticleSystem;

	[Tooltip("The sparks particle system for the hit effect")]
	[SerializeField]
	private ParticleSystem _sparksParticleSystem;

    [Tooltip("The divisor to apply to damage when determining amount of blood drops to emit - damage to drops ratio")]
    [Range(1, 50)]
    [SerializeField]
    private float _damageToBloodDivisor = 10;

    [Tooltip("How much randomization should occur on the amount of blood emitted via damage")]
    [Range(0, 1)]
    [SerializeField]
    private float _bloodAmountRandomPercentage = 0.2f;

    [Tooltip("How long should the emission of blood take")]
    [Range(0f, 0.2f)]
    [SerializeField]
    private float _burstDuration = 0.06f;

    [Tooltip("With how many particle bursts should the blood be emitting")]
    [Range(1, 10)]
    [SerializeField]
    private int _burstNumber = 4;

    public void EmitBlood(float damageAmount, Vector3 hitFaceNormal)
	{
        // Example: 50 damage with divisor 10 and 20% randomization is 5 times a factor between 0.8
        // and 1.2. That gives 4 to 6 drops after truncation, and never fewer than 1.
        int bloodAmount = Mathf.Max(1, (int)((damageAmount / _damageToBloodDivisor) * Random.Range(1 - _bloodAmountRandomPercentage, 1 + _bloodAmountRandomPercentage)));
        transform.forward = hitFaceNormal;

        StartCoroutine(EmitBloodBursts(bloodAmount));

        if (_cartoonBangParticleSystem) { _cartoonBangParticleSystem.Play(); }
        if (_impactRingsParticleSystem) { _impactRingsParticleSystem.Play(); }
        if (_sparksParticleSystem) { _sparksParticleSystem.Play(); }
    }

    private IEnumerator EmitBloodBursts(int bloodAmount)
    {
        for (int burstIndex = 0; burstIndex < _burstNumber; ++ burstIndex)
        {
            // Integer division drops the remainder, and each burst emits at least one. So 6 drops
            // over 4 bursts emit 1 per burst, 4 in total, while 2 drops still emit 4.
            _bloodSplatterParticleSystem.Emit(Mathf.Max(1, bloodAmount / _burstNumber));

            // There is no wait after the last burst. With the defaults, 4 bursts wait 0.015
            // seconds three times, 0.045 seconds in all.
            if(burstIndex < _burstNumber - 1)
            {
                yield return new WaitForSeconds(_burstDuration / _burstNumber);
            }
        }
    }

    private void OnDestroy()
    {
        StopAllCoroutines();
    }
}
