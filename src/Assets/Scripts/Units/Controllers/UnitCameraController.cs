/*
 * Exposes the transform the camera follows and a tunable follow distance multiplier. When the unit
 * becomes the local player's unit and its controller is not a bot, the unit is handed to the
 * CameraManager. The follow target's starting local offset is recorded in Awake.
 */
using Assets.Scripts.Managers;
using CobraNewtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Units.Controllers
{
    public class UnitCameraController : BaseUnitController
    {
        [SerializeField]
        private Transform _cameraFollowTransform;
        
        /// <summary>
        /// Settable from JSON as well as the inspector. The inspector limits it to the range 0 to
        /// 20.
        /// </summary>
        [JsonProperty]
        [SerializeField]
        [Range(0f, 20f)]
        private float _cameraFollowDistanceMultiplier = 5f;

        public float CameraFollowDistanceMultiplier
        {
            get { return _cameraFollowDistanceMultiplier; }
        }

        public Vector3 OriginalCameraFollowDelta
        {
            get;
            private set;
        }

        public Transform CameraFollowTarget
        {
            get { return _cameraFollowTransform; }
        }
        
        protected override void Awake()
        {
            base.Awake();
            
            // Without an assigned follow transform, the offset stays at the zero vector.
            if (CameraFollowTarget)
            {
                OriginalCameraFollowDelta = CameraFollowTarget.localPosition;
            }
        }

        protected override void OnFlaggedAsLocalPlayerUnit()
        {
            // Bots never take over the camera.
            if (Owner.PlayerController.ServerController.IsBot)
            {
                return;
            }
            
            MonoSingleton<CameraManager>.instance.SetPlayerOwnedUnit(Owner);
        }
        
        private void UNetVersion()
        {
        }

        /// <summary>
        /// This controller adds nothing of its own to the network stream beyond the base class.
        /// </summary>
        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            bool baseWritten = base.OnSerialize(writer, forceAll);
            return baseWritten;
        }

        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            base.OnDeserialize(reader, initialState);

        }
    }
}
