/*
 * Spawns a networked wall that the server removes after a fixed lifetime, or as soon as its
 * Damageable dies. The server records the wall's yaw in a sync var and schedules the timed
 * destroy. Clients apply theme materials, copy that yaw, tilt only the inner model by a random
 * offset, and play an explosion effect when the network object is destroyed.
 */
namespace Assets.Scripts.Weapons
{
    using Assets.Scripts.Types;
    using Beebyte.Obfuscator;
    using CobraNewtonsoft.Json;
    using Themes;
    using UnityEngine;
    using UnityEngine.Networking;

    /// <summary>
    /// A spawnable wall that is destroyed automatically after its lifetime or when it dies.
    /// </summary>
    [RequireComponent(typeof(BoxCollider), typeof(Damageable))]
    [JsonObject(memberSerialization: MemberSerialization.OptIn), Skip]
    public class MonsterWall : BaseSpawnable
    {
        [Tooltip("The visual model of the wall")]
        [SerializeField] Transform _model;

        /// <summary>
        /// Server-side yaw captured at start; clients read it in OnStartClient so their facing
        /// matches the server's.
        /// </summary>
        [SyncVar] float _yRotationSyncVar;

        [Range(1f, 10f), SerializeField, JsonProperty]
        [Tooltip("How long (in seconds) should the wall be automatically destroyed after it was created")]
        private float _lifeTime = 3f;

        [SerializeField, JsonProperty]
        [Tooltip("How much randomness should we add to the visual rotation of the wall model")]
        Vector3 _visualRandomnessLimit = new Vector3(5f, 15f, 5f);

        public override void OnStartServer()
        {
            base.OnStartServer();
            _yRotationSyncVar = transform.eulerAngles.y;
            Invoke("DestroyWall", _lifeTime);
            GetComponent<Damageable>().Died += OnDied;
        }

        void OnDied(Damageable damageable) 
        {
            // Cancels the pending lifetime destroy, so this death path is the only one that
            // destroys the object.
            CancelInvoke();
            DestroyWall();
        }

        [Server]
        void DestroyWall()
        {
            NetworkServer.Destroy(gameObject);
        }

        public override void OnNetworkDestroy()
        {
            base.OnNetworkDestroy();
            
            // Only clients play the effect; a dedicated server stops here.
            if (!isClient) return;

            // On clients play the disappearance effect
            CancelInvoke();
            if (EffectManager.Instance != null)
                EffectManager.Instance.InstantiateAndPlayEffect(EffectType.Explosion, transform.position, 4);
        }

        public override void OnStartClient()
        {
            base.OnStartClient();
            SetupThemeMaterials();
            var euRot = transform.eulerAngles;
            euRot.y = _yRotationSyncVar;
            transform.eulerAngles = euRot;
            Vector3 modelRotation = _model.eulerAngles;
            // Each client rolls its own offset, so the tilt differs between players and is purely
            // visual. With the default limit (5, 15, 5), the yaw offset lies between -15 and 15
            // degrees.
            Vector3 rotationAdder = new Vector3(
                Random.Range(-_visualRandomnessLimit.x, _visualRandomnessLimit.x),
                Random.Range(-_visualRandomnessLimit.y, _visualRandomnessLimit.y),
                Random.Range(-_visualRandomnessLimit.z, _visualRandomnessLimit.z)
                );

            modelRotation += rotationAdder;
            _model.eulerAngles = modelRotation;
        }

        private void SetupThemeMaterials()
        {
            if(_model == null) return;
            // Passing true also collects renderers on inactive children.
            MeshRenderer[] meshRenderers = _model.GetComponentsInChildren<MeshRenderer>(true);
            foreach (MeshRenderer meshRenderer in meshRenderers)
            {
                meshRenderer.material = ThemeManager.ThemeMaterials.Color;
            }
        }
    }
}
