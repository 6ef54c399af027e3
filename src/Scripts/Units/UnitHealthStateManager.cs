/*
 * Maps a unit's health ratio to one of several configured health states and raises
 * UnitHealthStateChanged when the matching state changes. In Awake it turns the serialized list
 * into ratio ranges. Each entry covers from its own minimum up to the previous entry's minimum,
 * starting from 1. The list must be ordered by strictly falling minimums, or the component logs an
 * error and destroys itself. After a valid setup it listens to the Damageable's health changes to
 * re-pick the state. It stops listening, and drops its own subscribers, when the unit dies or the
 * component is destroyed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Beebyte.Obfuscator;
using CobraNewtonsoft.Json;
using UnityEngine;

namespace Units
{
    [Skip]
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class UnitHealthStateData
    {
        [SerializeField]
        [JsonProperty]
        private Types.UnitHealthStateType _unitHealthStateType;

        /// <summary>
        /// Lower bound of this state's health range; the upper bound is the previous entry's value,
        /// or 1 for the first entry.
        /// </summary>
        [Range(0, 1f)]
        [JsonProperty]
        [SerializeField]
        private float _minimumAllowedLifeRatio;

        [Range(1, 5f)]
        [SerializeField]
        [JsonProperty]
        private float _pushForceMultiplier;

        public Types.UnitHealthStateType UnitHealthStateType { get { return _unitHealthStateType; } }

        public float MinimumAllowedLifeRatio { get { return _minimumAllowedLifeRatio; } }

        public float PushForceMultiplier { get { return _pushForceMultiplier; } }
    }

    //Note: This component won't be added automatically to prefabs upon code compile, ref: http://answers.unity3d.com/questions/205743/what-is-requirecomponent-really.html
    [RequireComponent(typeof(BaseUnit), typeof(Damageable))]
    [JsonObject(MemberSerialization.OptIn)]
    public class UnitHealthStateManager : MonoBehaviour
    {
        public event Action<UnitHealthStateData> UnitHealthStateChanged;
        public UnitHealthStateData CurrentUnitHealthStateData { get { return _currentUnitHealthStateData; } }

        private BaseUnit _baseUnit = null;

        private Damageable _damageable = null;

        [JsonProperty]
        [SerializeField]
        private UnitHealthStateData[] _unitHealthStateDataList = null;

        private UnitHealthStateData _currentUnitHealthStateData = null;

        /// <summary>
        /// Keyed by the configured entry; the Vector2 holds x as the minimum ratio and y as the
        /// maximum ratio.
        /// </summary>
        private Dictionary<UnitHealthStateData, Vector2> _lifeRangeToUnitHealthStateDictionary;
        private const float MAXIMUM_LIFE_RATIO = 1;


        #region Monobehaviour Functions

        private void Awake()
        {
            Initialize();
        }

        private void OnDestroy()
        {
            ClearEventListeners();
        }

        #endregion

        private void ClearEventListeners()
        {
            // Also clears outside subscribers, so nothing hears state changes after death or
            // destruction.
            UnitHealthStateChanged = null;

            // Null when Initialize failed before fetching components, in which case nothing was
            // subscribed.
            if(_damageable ==null)
            {
                return;
            }
            _damageable.HealthChanged -= OnUnitHealthChanged;
            _damageable.Died -= OnUnitDied;
        }

        private void Initialize()
        {
            // Runs before the components are fetched, so on failure no event handlers are
            // attached.
            var setupLifeRangeDictionary = SetupLifeRangeDictionary();

            if(!setupLifeRangeDictionary)
            {
                Debug.LogError("Unable to SetupLifeRangeDictionary, UnitHealthStateManager initialization failed");
                Destroy(this);
                return;
            }
            
            _baseUnit = GetComponent<BaseUnit>();
            _damageable = GetComponent<Damageable>();
            _damageable.HealthChanged += OnUnitHealthChanged;
            _damageable.Died += OnUnitDied;

            // Picks the starting state at once. Since the previous value is null, the event fires
            // if any range matches.
            SetUnitHealthState();
        }

        private bool SetupLifeRangeDictionary()
        {
            _lifeRangeToUnitHealthStateDictionary = new Dictionary<UnitHealthStateData, Vector2>();

            var previousLifeRatio = MAXIMUM_LIFE_RATIO;
            for (var i = 0; i < _unitHealthStateDataList.Length; i++)
            {
                var unitHealthStateData = _unitHealthStateDataList[i];
                // Minimums must fall strictly. For example, 0.6, 0.3, 0 give ranges [0.6,1],
                // [0.3,0.6] and [0,0.3], while a first entry of 1 or a repeated 0.3 fails setup.
                if (unitHealthStateData.MinimumAllowedLifeRatio >= previousLifeRatio)
                {
                    Debug.LogErrorFormat(
                        "Health State: {0}, MinimumLifeRatio: {1} is larger or equal to previous Health State MinimumLifeRatio: {2}",
                        unitHealthStateData.UnitHealthStateType,
                        unitHealthStateData.MinimumAllowedLifeRatio, previousLifeRatio);
                    return false;
                }

                _lifeRangeToUnitHealthStateDictionary.Add(unitHealthStateData,
                    new Vector2(unitHealthStateData.MinimumAllowedLifeRatio, previousLifeRatio));

                previousLifeRatio = unitHealthStateData.MinimumAllowedLifeRatio;
            }

            return true;
        }

        private void OnUnitDied(Damageable damageable)
        {
            ClearEventListeners();
        }

        private void OnUnitHealthChanged(Damageable damageable, float f)
        {
            SetUnitHealthState();
        }

        private void SetUnitHealthState()
        {
            var previousUnitHealthStateData = _currentUnitHealthStateData;

            // Ranges share their end points, so a ratio such as 0.6 fits two entries and whichever
            // the dictionary yields first wins. If no range matches, for example a ratio of 0.1
            // when the lowest minimum is 0.2, the result is null.
            _currentUnitHealthStateData =
                _lifeRangeToUnitHealthStateDictionary.FirstOrDefault(unitHealthStateData =>
                        _damageable.LifeRatio >= unitHealthStateData.Value.x &&
                        _damageable.LifeRatio <= unitHealthStateData.Value.y).Key;
                
            // Compares by reference, so the event fires only when a different entry, or null, is
            // chosen.
            if(previousUnitHealthStateData == _currentUnitHealthStateData)
            {
                return;
            }

            UnitHealthStateChanged.SafeInvoke(_currentUnitHealthStateData, true);
        }
    }
}
