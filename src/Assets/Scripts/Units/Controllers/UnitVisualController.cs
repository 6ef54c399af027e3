/*
 * Creates and drives the visible side of a networked unit. On Awake it instantiates the unit's
 * model by unit type, parents it under the model container and collects renderers. On client start
 * it hooks the owner's death so that a death animation or explosion plays. When the unit becomes
 * the local player's, it plays a spawn sequence (a delayed army teleport-in or a monster reveal),
 * adds a range indicator and binds the world UI. A flag set on the server is replicated to
 * clients, which use it to decide whether a monster's mesh starts shown.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Abilities.Base;
using Assets.Scripts.Data;
using Assets.Scripts.FX;
using Assets.Scripts.Managers;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using Beebyte.Obfuscator;
using CobraNewtonsoft.Json;
using MideRel.Extensions;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Units.Controllers
{
    /// <summary>
    /// Sync vars of this behaviour go out on channel 0 at an interval of one second.
    /// </summary>
    [NetworkSettings(channel = 0, sendInterval = 1f)]
    [JsonObject(MemberSerialization.OptIn)]
    [Skip]
    public class UnitVisualController : BaseUnitController
    {
        #region Properties
        
        public bool DidUnitSpawnSyncVar
        {
            get { return _didUnitSpawnSyncVar; }
        }
        
        public Animator Animator { get; private set; }
        public BaseUnitModel BaseUnitModel { get; private set; }
        public Transform Model { get; private set; }
        public WorldUIController WorldUiController { get; private set;  }

        /// <summary>
        /// Falls back to this object's transform while no model is assigned; TryLoadUnitModel also
        /// sets Model to this transform when no model could be instantiated.
        /// </summary>
        public Transform VisualTransform
        {
            get { return Model != null ? Model : transform; }
        }

        /// <summary>
        /// Null when no model was loaded, so callers such as TryAnimateDeath check it before
        /// setting triggers.
        /// </summary>
        public Animator ModelAnimator
        {
            get { return BaseUnitModel == null ? null : BaseUnitModel.Animator; }
        }
        
        public Transform ModelContainer
        {
            get { return _modelPosition; }
        }

        /// <summary>
        /// Set to true only in OnStartServer; clients read the replicated value in
        /// TryStartMonsterClient to show or keep hidden a monster's mesh.
        /// </summary>
        [SyncVar] private bool _didUnitSpawnSyncVar;

        [SerializeField]
        private Transform _modelPosition;

        #endregion
        
        #region Members

        /// <summary>
        /// Starts as every renderer under this object, inactive ones included;
        /// OnAllAbilitiesRegistered replaces it with the model's renderers plus the blob shadow.
        /// </summary>
        private IList<Renderer> _renderers;

        #endregion
        
        #region Owner events

        protected override void Awake()
        {
            base.Awake();

            PlayerControllerClient.LocalUnitSpawned += OnLocalUnitSpawned;
            
            Owner.Abilities.AllAbilitiesRegistered += OnAllAbilitiesRegistered;
            
            Animator = GetComponent<Animator>();
            
            _renderers = new List<Renderer>();
            // Filled before TryLoadUnitModel instantiates the model, so the model's renderers join
            // the list only when OnAllAbilitiesRegistered rebuilds it.
            _renderers.AddRange(GetComponentsInChildren<Renderer>(true));
            
            TryLoadUnitModel();
        }
        
        private void OnLocalUnitSpawned()
        {
            TryAddAirUnitPositionVisualizer();
        }
        
        protected override void OnDestroy()
        {
            base.OnDestroy();

            PlayerControllerClient.LocalUnitSpawned -= OnLocalUnitSpawned;
            
            // Died is subscribed only in OnStartClient, so an instance that never started as a
            // client may reach here without a damageable hook.
            if(Owner != null && Owner.Damageable != null)
                Owner.Damageable.Died -= OnOwnerDied;
        }

        public override void OnStartClient()
        {
            base.OnStartClient();
            
            Owner.Damageable.Died += OnOwnerDied;
            
            TryStartMonsterClient();
        }

        protected override void OnStartClientWithLocalPlayerControllerAssigned()
        {
            base.OnStartClientWithLocalPlayerControllerAssigned();

            SetupUnitAffiliation();
            TryAddAirUnitPositionVisualizer();
        }
        
        /// <summary>
        /// Runs both when the local player's unit spawns and when the local player controller is
        /// assigned. It only acts for air unit types whose owner really is an AirUnit, and only
        /// when the local player is in monster selection or owns the unit.
        /// </summary>
        private void TryAddAirUnitPositionVisualizer()
        {
            if (!Owner.Type.IsAirUnitType()) 
                return;

            var airU = Owner as AirUnit;
            if (airU == null)
                return;
            
            var playerSelection = PlayerControllerClient.Me.ClientController.UnitSelectionControllerClient;
            
            if (!playerSelection.IsMonsterSelection && !Owner.IsMine)
                return;

            airU.InstantiateAirUnitPositionVisualizer();
        }

        [Client]
        public void SetupUnitAffiliation()
        {
            // Only the local player's own army units that have a model and a material controller
            // get the local player material; all other units keep their default material.
            if (!Owner.IsMine || !BaseUnitModel || !BaseUnitModel.MaterialController || !Owner.Type.IsArmyUnitType()) 
                return;

            BaseUnitModel.MaterialController.SetMaterial(MonoSingleton<UnitVisualsManager>.instance.LocalPlayerMaterial);
        }

        private void TrySetupLocalBaseUnitModel()
        {
            if(BaseUnitModel == null)
                return;

            BaseUnitModel.SetupLocalUnit();
        }
        
        /// <summary>
        /// A monster's mesh is hidden on load; here it is shown at client start only if the server
        /// already marked the unit as spawned, otherwise it stays hidden until
        /// TryAnimateMonsterSpawn reveals it.
        /// </summary>
        private void TryStartMonsterClient()
        {
            if (!Owner.Type.IsMonsterUnitType())
                return;

            var monsterModel = BaseUnitModel as MonsterModel;
            
            if (monsterModel != null)
                monsterModel.SetMeshVisibility(_didUnitSpawnSyncVar);
        }

        public override void OnStartServer()
        {
            base.OnStartServer();
            
            _didUnitSpawnSyncVar = true;
        }

        private void OnOwnerDied(Damageable damageable)
        {
            TryAnimateDeath();
        }

        /// <summary>
        /// Order matters: the spawn animation first shows all renderers, and only then are the
        /// range indicator, world UI and local model setup added.
        /// </summary>
        protected override void OnFlaggedAsLocalPlayerUnit()
        {
            base.OnFlaggedAsLocalPlayerUnit();

            // dont animate cinematic units
            if (Owner.IsBotPlayer)
                return;

            TryAnimateSpawn();
            TryAddRangeIndicator();
            TrySetupWorldUiController();
            TrySetupLocalBaseUnitModel();
        }

        private void TrySetupWorldUiController()
        {
            WorldUiController = GetComponent<WorldUIController>();

            // Every unit type except Artillery passes true as the second argument.
            if (WorldUiController != null)
                WorldUiController.BindToLocalUnit(Owner, Owner.Type != UnitType.Artillery);
        }

        private void TryAddRangeIndicator()
        {
            gameObject.AddComponent<LocalPlayerRangeIndicator>();
        }
        
        #endregion
        
        #region Methods

        [Client]
        public void SetRenderersVisibility(bool isVisible)
        {
            if (_renderers == null)
                return;

            // Destroyed renderers are skipped, and particle renderers are left alone so effects
            // keep their own enabled state.
            foreach (var r in _renderers)
            {
                if (!r)
                    continue;

                if (r is ParticleSystemRenderer)
                    continue;

                r.enabled = isVisible;
            }
        }

        #endregion

        #region Event handling

        /// <summary>
        /// Once abilities are known, the model is bound to the owner and the renderer list is
        /// rebuilt from the model alone, so renderers outside the model that Awake collected stop
        /// being toggled. The blob shadow renderer is appended when the model provides one.
        /// </summary>
        private void OnAllAbilitiesRegistered()
        {
            if (BaseUnitModel == null)
                return;

            BaseUnitModel.BindToUnit(Owner);

            // reinitialize renderers list in case regamemode skin swapping is used (UT, VP)
            _renderers = new List<Renderer>();
            _renderers.AddRange(BaseUnitModel.GetComponentsInChildren<Renderer>(true));
            var r = BaseUnitModel.GetBlobShadowRenderer();
            if (r != null)
                _renderers.Add(r);
        }

        #endregion

        #region Unit Model

        private void TryLoadUnitModel()
        {
            // When no model is found for the type, Model becomes this transform so that
            // VisualTransform and the death explosion still have a position to use.
            BaseUnitModel = GameResourceManager.UnitModelResourceManager.Instantiate(Owner.Type);

            if (BaseUnitModel == null)
            {
                Model = transform;
                return;
            }

            Model = BaseUnitModel.transform;
            // Passing false keeps the model's local pose relative to the container instead of its
            // world pose; ApplyOffset then adjusts it.
            Model.SetParent(Owner.VisualController.ModelContainer, false);
            BaseUnitModel.ApplyOffset();

            // The air and monster setup below is client-only, because it concerns movement visuals
            // and mesh visibility.
            if (!WelrenexNetworkManager.IsClient)
                return;

            TrySetupAirUnitsModel();
            TrySetupMonstersModel();
        }

        private void TrySetupMonstersModel()
        {
            if (!Owner.Type.IsMonsterUnitType())
                return;

            var monsterModel = BaseUnitModel as MonsterModel;
            
            if (monsterModel != null)
                monsterModel.SetMeshVisibility(false);
        }

        private void TrySetupAirUnitsModel()
        {
            // Soldier is handled as a saucer. It gets its aircraft controller set up like an air
            // unit, and the controller is then disabled, since Setup enables it.
            var isSaucer = Owner.Type.Equals(UnitType.Soldier);

            if (!Owner.Type.IsAirUnitType() && !isSaucer)
                return;

            var controller = BaseUnitModel.AircraftMovementController;
            
            if (controller != null)
            {
                // Setup() executes enable on the movement controller 
                controller.Setup(Owner);

                if (isSaucer)
                    controller.enabled = false;

            }
            else
            {
                Debug.LogErrorFormat("Unit model for air unit of type {0} lacks an aircraft movement controller",
                    Owner.Type);
            }
        }

        #endregion

        #region Animations

        /// <summary>
        /// Mechanical units hide their model and play an explosion at the model's position, scaled
        /// by unit type. Other units set the Die trigger only when the model animator exists and
        /// its object is active, and monsters also shake the camera.
        /// </summary>
        [Client]
        private void TryAnimateDeath()
        {
            if (Owner.Type.IsMechanicalUnitType())
            {
                Model.gameObject.SetActive(false);

                var effectScale = EffectManager.Instance.GetMechanicalExplosionScaleByType(Owner.Type);
                EffectManager.Instance.InstantiateAndPlayEffect(EffectType.MechanicalExplosion,
                    Model.position, effectScale);

                return;
            }

            if (ModelAnimator == null || !ModelAnimator.gameObject.activeSelf)
                return;
            
            ModelAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.Die]);

            if (Owner.Type.IsMonsterUnitType())
                CameraShakeData.TryShake(gameObject);
        }
        
        /// <summary>
        /// In unit preview the mesh is revealed at once, with no animation. Otherwise the coroutine
        /// polls each frame until the animator is active and enabled, then reveals the mesh, sets
        /// the Spawn trigger, applies the spawn fresnel colour and plays the spawn effect at the
        /// unit's position.
        /// </summary>
        [Client]
        private IEnumerator TryAnimateMonsterSpawn()
        {
            var monsterModel = BaseUnitModel as MonsterModel;
            
            if(GameManager.ClientState == ClientStateType.UnitPreview)
            {
                if(monsterModel != null)
                    monsterModel.SetMeshVisibility(true);
            }
            else
            {
                if (ModelAnimator == null)
                    Debug.LogWarning("Tried to activate 'monster spawn' animation but model animator is null");
                else
                {
                    while (!ModelAnimator.isActiveAndEnabled)
                        yield return null;

                    if(monsterModel != null)
                        monsterModel.SetMeshVisibility(true);
                    
                    ModelAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.Spawn]);

                    BaseUnitModel.MaterialController.SetMaterialProperty(MaterialProperty.FresnelColor, MonoSingleton<UnitVisualsManager>.instance.MonsterSpawnFresnelColor);

                    EffectManager.Instance.InstantiateAndPlayEffect(EffectType.MonsterSpawn, transform.position, 1f);
                }
            }
        }

        [Client]
        public void TryAnimateSpawn(float delay = 0f)
        {
            // Renderers are shown for every unit type; only army and monster types get an
            // animation, and only the army path uses delay.
            SetRenderersVisibility(true);

            if (Owner.Type.IsArmyUnitType())
                StartCoroutine(TryAnimateArmySpawn(delay));
            else if(Owner.Type.IsMonsterUnitType())
                StartCoroutine(TryAnimateMonsterSpawn());
        }

        /// <summary>
        /// Army spawn uses the root Animator, not the model's. The unit UI is hidden and stays
        /// hidden until AnimateArmySpawn shows it again.
        /// </summary>
        [Client]
        private IEnumerator TryAnimateArmySpawn(float delay)
        {
            if (Animator == null)
            {
                Debug.LogWarning("Tried to activate 'teleport in' animation but animator is null");
                yield break;
            }

            Owner.UiController.SetVisible(false);

            while (!Animator.isActiveAndEnabled)
                yield return null;

            // first unit spawning in round, play teleport-in cinematic camera
            if (Owner.IsMine && PlayerControllerClient.Me && PlayerControllerClient.Me.IsFirstSpawnInRound)
            {
                // The flag is cleared first, so only one unit per round starts the cinematic, and
                // that unit uses the configured spawn delay instead of the delay passed in.
                PlayerControllerClient.Me.IsFirstSpawnInRound = false;

                MonoSingleton<CameraManager>.instance.InitiateArmySpawnCinematicSequence();
                StartCoroutine(AnimateArmySpawnDelayed(MonoSingleton<GlobalConfigManager>.instance.ArmyUnitSpawnDelay));
            }
            else
            {
                StartCoroutine(AnimateArmySpawnDelayed(delay));
            }
        }

        [Client]
        private void AnimateArmySpawn()
        {
            Animator.TrySetTrigger(AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.TeleportIn]);
            BaseUnitModel.TryTweenTeleportEffectAdditiveFadeout();
            Owner.UiController.SetVisible(true);
        }

        [Client]
        private IEnumerator AnimateArmySpawnDelayed(float delay)
        {
            // The PreTeleportIn trigger fires only for a nonzero delay. For example, with a delay
            // of 2 it fires now and TeleportIn follows 2 seconds later; with a delay of 0 the unit
            // goes straight to TeleportIn.
            if (!delay.Equals(0f))
                Animator.TrySetTrigger(
                    AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.PreTeleportIn]);

            yield return new WaitForSeconds(delay);
            AnimateArmySpawn();
        }

        #endregion
    }
}
