/*
 * Stores formula strings for each ability and attribute, and looks them up through a nested
 * dictionary. A single shared instance is created on first use, either by Instance or by
 * LoadFromJson. It clones the prefab loaded from Resources, keeps the clone alive across scene
 * loads, applies optional JSON and then bakes the lookup table. Calling LoadFromJson again
 * repopulates that same clone and rebakes it. GetFormula reads only the baked table, so any change
 * to _abilityFormulas takes effect only after BakeData runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Abilities;
using Assets.Scripts.Types;
using CobraNewtonsoft.Json;
using UnityEngine;

namespace Assets.Scripts.Abilities
{
    /// <summary>
    /// With OptIn, JSON reads and writes only members marked JsonProperty, which here is only
    /// _abilityFormulas.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class AbilityFormulasConfiguration : MonoBehaviour
    {
        private const string ResourceName = "Ability Upgrade Formulas";

        /// <summary>
        /// Shared clone, set once by Instantiate and reused afterwards.
        /// </summary>
        private static AbilityFormulasConfiguration _instance;

        [SerializeField]
        [JsonProperty]
        private AbilityFormula[] _abilityFormulas;

        /// <summary>
        /// Rebuilt from _abilityFormulas by BakeData, and the only source GetFormula consults.
        /// </summary>
        private readonly Dictionary<AbilityType, Dictionary<SimpleAttributeType, string>> _bakedData =
            new Dictionary<AbilityType, Dictionary<SimpleAttributeType, string>>();

        /// <summary>
        /// The first call builds the instance with this JSON applied. Later calls overwrite the
        /// existing instance and rebake it.
        /// </summary>
        public static void LoadFromJson(string json)
        {
            if (_instance == null)
            {
                _instance = Instantiate(json);
            }
            else
            {
                _instance.InternalLoadFromJson(json);
                _instance.BakeData();
            }
        }

        private void InternalLoadFromJson(string json)
        {
            // Null or empty JSON keeps the values serialized on the prefab.
            if (string.IsNullOrEmpty(json))
            {
                return;
            }

            JsonConvert.PopulateObject(json, this);
        }

        /// <summary>
        /// For ability A without attribute X, a warning is logged and None's X formula is returned.
        /// If None also lacks X, the method throws. Recursion is at most one level deep, because a
        /// None lookup either returns or throws.
        /// </summary>
        public string GetFormula(AbilityType ability, SimpleAttributeType attributeType)
        {
            Dictionary<SimpleAttributeType, string> attributeTypeToFormula;
            if (!_bakedData.TryGetValue(ability, out attributeTypeToFormula))
            {
                // None is the fallback entry, and this check stops endless recursion when None
                // itself is missing.
                if (ability == AbilityType.None)
                {
                    throw new Exception($"Failed to find ability {ability} fallback!");
                }

                return GetFormula(AbilityType.None, attributeType);
            }

            string formula;
            if (!attributeTypeToFormula.TryGetValue(attributeType, out formula))
            {
                if (ability == AbilityType.None)
                {
                    throw new Exception($"Failed to find attribute {attributeType} fallback!");
                }

                Debug.LogWarningFormat("Ability {0} has no attribute {1}, falling back to none.", ability,
                    attributeType);
                return GetFormula(AbilityType.None, attributeType);
            }

            return formula;
        }

        public static AbilityFormulasConfiguration Instance
        {
            get
            {
                if (_instance != null)
                {
                    return _instance;
                }

                _instance = Instantiate();

                return _instance;
            }
        }

        public static AbilityFormulasConfiguration GetFormulaResource()
        {
            // FirstOrDefault yields null when nothing is found at the path, and Instantiate turns
            // that into an exception.
            return Resources.LoadAll<AbilityFormulasConfiguration>(ResourceName).FirstOrDefault();
        }

        private static AbilityFormulasConfiguration Instantiate(string json = null)
        {
            AbilityFormulasConfiguration resource = GetFormulaResource();
            if (resource == null)
            {
                throw new Exception("Failed to find AbilityFormulasConfiguration resource!");
            }

            // The argument is an object rather than a string, so this resolves to
            // UnityEngine.Object.Instantiate. JSON and baking then change the copy, not the loaded
            // resource.
            var clonedResource = Instantiate(resource);
            DontDestroyOnLoad(clonedResource.gameObject);

            clonedResource.InternalLoadFromJson(json);
            clonedResource.BakeData();
            return clonedResource;
        }

        private void BakeData()
        {
            // Clearing first lets a rebake run without duplicate-key errors from the earlier bake.
            _bakedData.Clear();

            int index = -1;
            foreach (var abilityFormula in _abilityFormulas)
            {
                index++;

                var newFormula = new Dictionary<SimpleAttributeType, string>();
                try
                {
                    // Dictionary.Add throws on a duplicate ability. The first entry is kept, and
                    // the duplicate's formulas are skipped entirely.
                    _bakedData.Add(abilityFormula.Ability, newFormula);
                }
                catch (Exception e)
                {
                    Debug.LogErrorFormat("Error while trying to add ability: {0} index: {2} (Probably duplicate key)\n{1}",
                        abilityFormula.Ability, e, index);
                    continue;
                }

                foreach (var formulaData in abilityFormula.Formulas)
                {
                    try
                    {
                        // A duplicate attribute within one ability keeps its first formula, and
                        // the loop continues.
                        newFormula.Add(formulaData.Attribute, formulaData.Formula);
                    }
                    catch (Exception e)
                    {
                        Debug.LogErrorFormat(
                            "Error while trying to add ability: {0} attribute: {1} index: {3}, (Probably duplicate key)\n{2}",
                            abilityFormula.Ability, formulaData.Attribute, e, index);
                    }
                }
            }
        }
    }
}
