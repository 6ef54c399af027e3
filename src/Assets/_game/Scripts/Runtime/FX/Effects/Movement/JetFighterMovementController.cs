/*
 * Drives wingtip vortex particle emission for a jet fighter from how fast it is rotating. After
 * the base aircraft movement update runs, the absolute DeltaRotationAverage is passed through an
 * emission curve. The result is scaled by a multiplier and written as rate over distance to every
 * assigned particle system. The rotation speed the base class asks for comes from the unit's jet
 * fighter movement controller.
 */
using UnityEngine;
using Assets.Scripts.Units;
using Assets.Scripts.Units.Controllers.MovementControllers;

namespace Assets.Scripts.FX
{
    public class JetFighterMovementController : BaseAircraftMovementController
    {
        #region Fields And Properties

        [Tooltip("A curve describing the vortices emission as a function of the rotation acceleration")]
        [Header("Vortices Handling")]
        [SerializeField]
        [Space]
        private AnimationCurve _vorticesEmissionCurve;

        [Tooltip("The vortices effect particle systems")]
        [SerializeField]
        private ParticleSystem[] _vorticesParticleSystems;

        private ParticleSystem.EmissionModule _emissionModule;

        [Tooltip("A curve describing the vortices emission as a function of the rotation acceleration")]
        [SerializeField]
        private float _maxVorticesMultiplier = 20;

        #endregion Fields And Properties

        #region Unity Methods

        protected override void Awake()
        {
            base.Awake();

            if (_vorticesEmissionCurve == null)
            {
                // The fallback is a linear curve from (0,0) to (1,1), so a rotation average of 0.5
                // gives an emission factor of 0.5.
                _vorticesEmissionCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
            }
        }

        protected override float GetRotationSpeed(BaseUnit unit)
        {
            JetFighterUnitMovementController jetFighterUnitMovementController = unit.MovementController as JetFighterUnitMovementController;
            // Units whose movement controller is not a jet fighter controller get a rotation speed
            // of 1.
            if (jetFighterUnitMovementController == null) { return 1; }
            return jetFighterUnitMovementController.RotationTurnSpeed;
        }

        #endregion Unity Methods

        #region API

        public override void HandleAircraftMovement()
        {
            base.HandleAircraftMovement();

            // Emission is refreshed on every movement update, right after the base handling.
            SetVorticesEmission();
        }

        #endregion API

        #region Internal Methods

        private void SetVorticesEmission()
        {
            float vorticesRateOverDistance = _vorticesEmissionCurve.Evaluate(Mathf.Abs(DeltaRotationAverage));

            foreach (ParticleSystem vorticesParticleSystem in _vorticesParticleSystems)
            {
                if (vorticesParticleSystem == null)
                {
                    continue;
                }

                _emissionModule = vorticesParticleSystem.emission;
                // Example: with the default multiplier of 20 and a curve value of 0.5, each system
                // emits 10 particles per unit of distance. EmissionModule is a struct wrapper, so
                // writing to this copy still changes the particle system.
                _emissionModule.rateOverDistance = new ParticleSystem.MinMaxCurve(_maxVorticesMultiplier * vorticesRateOverDistance);
            }
        }

        #endregion Internal Methods
    }
}
