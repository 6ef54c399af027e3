/*
 * A mine that scans on the server for one collider in range every scan interval, then chases it
 * and detonates after a follow delay. The server moves the mine itself and publishes its flattened
 * position in a sync var. Pure clients move toward that position and treat a non-zero value as the
 * signal that a target was found. On detection, only the owner's client gets a targeted RPC that
 * turns the red lamp steady and sets the animator flag. The explosion runs through the Mine base
 * coroutine, with the effect raised to the model's height.
 */
namespace Assets.Scripts.Weapons
{
    using Assets.Scripts.Managers;
    using Assets.Scripts.Player.Controller;
    using Assets.Scripts.Utils;
    using Beebyte.Obfuscator;
    using CobraNewtonsoft.Json;
    using UnityEngine;
    using UnityEngine.Networking;

    /// <summary>
    /// Sync vars go out at most every 0.3 seconds, which is why clients move locally between
    /// updates instead of snapping.
    /// </summary>
    [JsonObject(memberSerialization: MemberSerialization.OptIn), Skip]
    [NetworkSettings(channel = 2, sendInterval = 0.3f)]
    public class MovingMine : Mine
    {
        [SerializeField, JsonProperty] LayerMask _moveMask;
        [JsonProperty]
        [SerializeField] float _targetDetectionRadius = 10;
        
        [JsonProperty]
        [SerializeField] float _movementSpeed = 10;

        [JsonProperty]
        [SerializeField]
        float _scanInterval = 1;

        [SerializeField, JsonProperty]
        float _timeToFollowBeforeExplode = 2f;
        
        [Tooltip("Air mine's model")]
        [SerializeField] Transform _mineModelPivot;

        [Tooltip("Air Mine model's animator")]
		[SerializeField] Animator _airMineAnimator;
        
        [Tooltip("Blinking red lamp's particle system")]
        [SerializeField]ParticleSystem _redLightParticleSystem;

        [Tooltip("Position of the mine's model")]
        [SerializeField, Range(100, 200)] float _mineRotationSpeed = 150;

        /// <summary>
        /// One-slot buffer: the overlap query can report at most one hit, and that hit becomes the
        /// target.
        /// </summary>
        readonly Collider[] _colliders = new Collider[1];

        /// <summary>
        /// Stays zero until the server starts chasing; IsTargetDetected treats any non-zero value
        /// as detected.
        /// </summary>
        [SyncVar] Vector2 _positionSyncVar;
        Transform _target;

        float _redLightDuration = 1;
        float _redLightBlinkDuration = 0.2f;

        public override void OnStartServer()
        {
            base.OnStartServer();
            // The first scan runs one interval after spawn, then repeats at the same rate until
            // CancelInvoke stops it.
            InvokeRepeating("SearchForTarget", _scanInterval, _scanInterval);
        }

        public override void OnStartClient()
        {
            base.OnStartClient();
            StartRedLightBlink();
            SetInitialRotation();
        }

        void StartRedLightBlink() 
        {
            // The system is stopped before its duration is changed, since Unity rejects duration
            // changes while a system is playing. Each particle lives 0.2 s within the 1 s
            // duration, which gives the blink.
            _redLightParticleSystem.Stop();
            var mainModule = _redLightParticleSystem.main;
            mainModule.duration = _redLightDuration;
            mainModule.startLifetime = _redLightBlinkDuration;
            _redLightParticleSystem.Play();
        }

        void TurnRedLightAlwaysOn() 
        {
            _redLightParticleSystem.Stop();
            var mainModule = _redLightParticleSystem.main;
            mainModule.duration = _redLightDuration;
            // Lifetime equal to duration keeps the lamp lit instead of blinking.
            mainModule.startLifetime = _redLightDuration;
            _redLightParticleSystem.Play();
        }

        private void SetInitialRotation()
        {
            var playerController = PlayerControllerClient.Me;
            if (playerController == null) return;
            // Points the mine model along the local player's unit model forward; skipped when
            // there is no local player controller.
            _mineModelPivot.rotation = Quaternion.LookRotation(playerController.Unit.VisualController.BaseUnitModel.transform.forward);
        }

        void SearchForTarget()
        {
            // Returns when nothing on the move mask lies within the detection radius.
            if(Physics.OverlapSphereNonAlloc(transform.position, _targetDetectionRadius, _colliders, _moveMask) == 0) return;

            // cancel potential detonation timer
            CancelInvoke();

            // The CancelInvoke above has no arguments, so it also stops the repeating scan: the
            // first hit locks the target for good.
            _target = _colliders[0].transform;
            // Notifies only the owner's client connection.
            CallTargetOnTargetDetected(Owner.PlayerController.connectionToClient);
            // With a delay of zero or less no timer is set, and the mine keeps following without a
            // timed detonation.
            if (_timeToFollowBeforeExplode > 0)
            {
                Invoke("OnServerTrapActivated", _timeToFollowBeforeExplode);
            }
        }

        [TargetRpc(channel = 4)]
        public void TargetOnTargetDetected(NetworkConnection playerConnection)
        {
            TurnRedLightAlwaysOn();
            _airMineAnimator.TrySetBool(AnimatorConsts.AnimatorParameterName.IsTargetDetected, true);
        }

        protected override void OnServerTrapActivated()
        {
            // cancel other invoke
            CancelInvoke();
            // The argumentless CancelInvoke before this stops both the scan and any pending follow
            // timer, so neither can start another explosion from this path.
            base.OnServerTrapActivated();
        }

        void Update()
        {   
            // Both run every frame, and each returns early unless its role applies; a host runs
            // only the server half.
            UpdateServer();
            UpdateClient();
        }

        void HandleMineRotationClient()
        {
            if(IsTargetDetected)
            {
                Vector3 dest = _positionSyncVar.AsVector3();
                dest.y = _mineModelPivot.position.y;
                Quaternion lookRotation = Quaternion.LookRotation(dest - _mineModelPivot.position);
                // RotateTowards caps the turn at speed times frame time: at 150 degrees per second
                // and 60 frames per second, that is 2.5 degrees a frame.
                _mineModelPivot.rotation = Quaternion.RotateTowards(_mineModelPivot.rotation, lookRotation, _mineRotationSpeed * Time.deltaTime);
            }
            else
            {
                // Without a target, the pivot turns its forward toward the mine's up axis.
                Quaternion lookRotation = Quaternion.LookRotation(transform.up);
                _mineModelPivot.rotation = Quaternion.RotateTowards(_mineModelPivot.rotation, lookRotation, _mineRotationSpeed * Time.deltaTime); 
            }
        }

        void UpdateClient()
        {
            // The host skips this, because UpdateServer already moves the real transform there.
            if(!isClient || isServer) return;
            //This only locally moves the object towards the target position synced from the server. 
            HandleMineRotationClient();
            if (!IsTargetDetected) return;
            
            var destination = _positionSyncVar.AsVector3();
            var position = transform.position;
            // The height from the synced value is replaced with the current height, so the mine
            // moves only horizontally.
            destination.y = position.y;
            transform.position = Vector3.MoveTowards(position, destination, _movementSpeed * Time.deltaTime);
        }

        void UpdateServer()
        {
            if (!isServer || _target == null) return;

            // Chases the target's current position each frame and republishes the result for
            // clients.
            transform.position = Vector3.MoveTowards(transform.position, _target.position, _movementSpeed * Time.deltaTime);
            _positionSyncVar = transform.position.ToVector2();
        }

        bool IsTargetDetected
        {
            get { return _positionSyncVar != Vector2.zero; }
        }

        /// <summary>
        /// Mine uses this only for the effect position; damage still centres on transform.position.
        /// </summary>
        protected override Vector3 GetExplosionPosition()
        {
            Vector3 pos = transform.position;
            pos.y = _mineModelPivot.position.y;
            return pos;
        }

        public void CallTargetOnTargetDetected(NetworkConnection playerConnection)
        {
            // Refuses to send unless a server is active.
            if (!NetworkServer.active)
            {
                Debug.LogError("TargetRPC Function TargetOnTargetDetected called on client.");
                return;
            }

            // The message carries a header, the RPC id and this object's netId, and is sent on
            // channel 4 to that one connection.
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)2);
            networkWriter.WritePackedUInt32((uint)MovingMine.kTargetRpcTargetOnTargetDetected);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            SendTargetRPCInternal(playerConnection, networkWriter, 4, "TargetOnTargetDetected");
        }

        /// <summary>
        /// Client-side dispatcher: casts the receiving behaviour and runs TargetOnTargetDetected
        /// with the client's ready connection.
        /// </summary>
        protected static void InvokeRpcTargetOnTargetDetected(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("TargetRPC TargetOnTargetDetected called on server.");
                return;
            }
            ((MovingMine)obj).TargetOnTargetDetected(ClientScene.readyConnection);
        }

        static MovingMine()
        {
            MovingMine.kTargetRpcTargetOnTargetDetected = 761689146;
            // Registers that dispatcher under the RPC id, so messages that arrive with this id
            // reach MovingMine.
            NetworkBehaviour.RegisterRpcDelegate(typeof(MovingMine), MovingMine.kTargetRpcTargetOnTargetDetected, new NetworkBehaviour.CmdDelegate(MovingMine.InvokeRpcTargetOnTargetDetected));
            NetworkCRC.RegisterBehaviour("MovingMine", 0);
        }

        private static int kTargetRpcTargetOnTargetDetected;
    }
}
