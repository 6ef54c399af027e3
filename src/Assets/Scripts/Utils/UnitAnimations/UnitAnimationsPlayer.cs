/*
 * An abstract base for previewing a unit model's animations. In Awake it instantiates one ability
 * model per configured AbilityType and places each into the unit model's container slot matching
 * its array index. Every frame it copies the slider value into the animator's Movement parameter.
 * AbilityButtonClicked forwards an index to OnAbilityButtonClicked, which is empty here so
 * subclasses can react to ability clicks.
 */
using Assets.Scripts.Abilities;
using Assets.Scripts.Managers;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Utils.UnitAnimations
{
    public abstract class UnitAnimationsPlayer : MonoBehaviour
    {
        #region --Variables--

        [SerializeField]
        private Animator _targetUnitModelAnimator;

        [SerializeField]
        private Slider _movementSlider;

        [SerializeField]
        private BaseUnitModel _unitModel;

        [SerializeField]
        private AbilityType[] _targetUnitAbilities;

        [SerializeField]
        private Button[] _abilityButtons;

        /// <summary>
        /// Parallel to _targetUnitAbilities: entry i is the model created for ability type i.
        /// </summary>
        private BaseAbilityModel[] _abilityModels;

        #endregion // --Variables--

        #region --Protected Properties--

        protected Animator TargetUnitModelAnimator
        {
            get { return _targetUnitModelAnimator; }
        }

        protected float CurrentMovementSpeed
        {
            get { return _movementSlider.value; }
        }

        protected BaseAbilityModel[] BaseAbilityModels
        {
            get { return _abilityModels; }
        }

        #endregion

        #region --Unity System Calls--

        /// <summary>
        /// A subclass that overrides Awake must call the base method, or BaseAbilityModels stays
        /// null.
        /// </summary>
        protected virtual void Awake()
        {
            InstantiateAbilities();
        }

        protected virtual void Update()
        {
            SetMovementSpeed(CurrentMovementSpeed);
        }

        #endregion // --Unity System Calls--

        #region --Public Functions--

        public virtual void AbilityButtonClicked(int abilityIndex)
        {
            OnAbilityButtonClicked(abilityIndex);
        }

        #endregion // --Public Functions--

        #region --Protected Virtual Functions--

        protected virtual void SetMovementSpeed(float speed)
        {
            // The Movement parameter is looked up through a precomputed hash rather than by name.
            TargetUnitModelAnimator.SetFloat(AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.Movement], speed);
        }

        protected virtual void OnAbilityButtonClicked(int abilityIndex)
        {
        }

        #endregion // --Protected Virtual Functions--

        #region --Private Functions--

        private void InstantiateAbilities()
        {
            _abilityModels = new BaseAbilityModel[_targetUnitAbilities.Length];

            for (int i = 0; i < _targetUnitAbilities.Length; i++)
            {
                AbilityType abilityType = _targetUnitAbilities[i];
                BaseAbilityModel abilityModel = GameResourceManager.AbilityModelResourceManager.Instantiate(abilityType);
                // The array index doubles as the container slot, so the order of
                // _targetUnitAbilities decides where each model is placed.
                _unitModel.TryPlaceAbilityModelOnlyInContainer(abilityModel.transform, abilityModel.Type, i, abilityModel.OwningBaseUnit);
                _abilityModels[i] = abilityModel;
            }
        }

        #endregion // --Private Functions--
    }
}
