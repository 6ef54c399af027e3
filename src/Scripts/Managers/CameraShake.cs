namespace Assets.Scripts.Managers
{
    using Assets.Scripts.Player.Controller;
    using UnityEngine;

    /// <summary>
    /// Shakes the camera's shake pivot (the object this sits on) by small random rotations. A shake's strength fades with
    /// the distance between its source and the local player's unit and decays by a fixed amount every frame.
    /// </summary>
    public class CameraShake : MonoSingleton<CameraShake>
    {
        [Tooltip("Degrees of rotation per unit of shake intensity")]
        [SerializeField]
        private float _degreesPerIntensity = 10f;

        private float _intensity;
        private float _decay;
        private Quaternion _restRotation = Quaternion.identity;

        protected override void InternalInit()
        {
            _restRotation = transform.localRotation;
        }

        protected override void InternalOnDestroy()
        {
        }

        public void ShakeByDistance(Transform source, float intensity, float maxDistance, float decay)
        {
            if (source == null || maxDistance <= 0f)
            {
                return;
            }

            var listener = PlayerControllerClient.Me != null && PlayerControllerClient.Me.Unit != null
                ? PlayerControllerClient.Me.Unit.transform.position
                : transform.position;
            var distance = Vector3.Distance(source.position, listener);
            var scaledIntensity = intensity * (1f - Mathf.Clamp01(distance / maxDistance));
            if (scaledIntensity <= _intensity)
            {
                return;
            }

            _intensity = scaledIntensity;
            _decay = Mathf.Max(decay, 0.0001f);
        }

        private void Update()
        {
            if (_intensity <= 0f)
            {
                return;
            }

            _intensity = Mathf.Max(0f, _intensity - _decay);
            transform.localRotation = _intensity > 0f
                ? _restRotation * Quaternion.Euler(Random.insideUnitSphere * _intensity * _degreesPerIntensity)
                : _restRotation;
        }
    }
}
