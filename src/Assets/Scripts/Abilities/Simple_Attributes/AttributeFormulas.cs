/*
 * Turns an ability's level into concrete field values. For each configured attribute it reads the
 * field's current value through reflection and substitutes that value and the level into a formula
 * chosen by ability type and attribute type. It then evaluates the formula and writes the result
 * back into the same field. SimpleAbilityAttributes is the entry point: it runs once per instance,
 * refuses prefab assets and raises Applied afterwards. Field lookups are cached statically, and
 * each attribute also caches its field and its container object.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Assets.Abilities;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using UnityEngine;

namespace Assets.Scripts.Abilities.Simple_Attributes
{
    public static class AttributeFormulas
    {
        /// <summary>
        /// Placeholder tokens replaced in the configured formula text.
        /// </summary>
        private const string LevelParameter = "{LEVEL}";
        private const string BaseParameter = "{BASE}";

        private static readonly ExpressionParser Parser = new ExpressionParser();

        /// <summary>
        /// Example with a formula such as "{BASE} * (1 + 0.1 * {LEVEL})": base 10 and level 3 give
        /// "10 * (1 + 0.1 * 3)", which evaluates to 13. The base is rounded to two decimals and
        /// printed with the invariant culture, so its decimal separator is a period.
        /// </summary>
        public static float CalculateResult(float baseValue, int level, SimpleAttributeType simpleAttributeType, AbilityType abilityType)
        {
            var formula = AbilityFormulasConfiguration.Instance.GetFormula(abilityType, simpleAttributeType);
            formula = formula.Replace(LevelParameter, level.ToString());
            formula = formula.Replace(BaseParameter,
                Math.Round(baseValue, 2).ToString(CultureInfo.InvariantCulture));
            return Parser.Evaluate(formula);
        }
    }

    [Serializable]
    public class SimpleAbilityAttribute
    {
        /// <summary>
        /// Static caches shared by all attributes: one maps a lookup key to a field, the other maps
        /// a component type to its full field list.
        /// </summary>
        private static readonly Dictionary<string, FieldInfo> CachedFields = new Dictionary<string, FieldInfo>();
        private static readonly Dictionary<Type, FieldInfo[]> CachedTypeFields = new Dictionary<Type, FieldInfo[]>();
        public SimpleAttributeType Type;
        public MonoBehaviour Component;
        public string FieldName;
        public bool IsVisibleInArmory = true;
        private object _localCachedFieldContainer;
        private FieldInfo _localCachedFieldInfo;

        /// <summary>
        /// Reflects over a type's fields once and reuses the array for later calls with the same
        /// type.
        /// </summary>
        private static FieldInfo[] GetTypeFieldInfos(Type type)
        {
            FieldInfo[] typeFields;
            if(!CachedTypeFields.TryGetValue(type, out typeFields))
            {
                typeFields = type.GetAllFields(typeof(MonoBehaviour), true).ToArray();
                CachedTypeFields.Add(type,typeFields);
            }

            return typeFields;
        }

        /// <summary>
        /// Finds the object that actually holds the field. When the field's ReflectedType is
        /// neither the component's type nor a base of it, the component's own field of that type is
        /// read, and its value is used as the container. A failure is logged and not cached, so the
        /// search repeats on the next call.
        /// </summary>
        private object GetFieldContainer()
        {
            if(_localCachedFieldContainer == null)
            {
                var fieldInfo = GetField();
                var componentType = Component.GetType();
                var currentTypeFields = GetTypeFieldInfos(componentType);
                
                //This component contains the desired field
                object fieldContainer = null;

                //If this component isn't derived from the type of the owner of the field tell the owner what type
                //of container should contain it
                if(fieldInfo.ReflectedType != null && fieldInfo.ReflectedType != componentType && !componentType.IsSubclassOf(fieldInfo.ReflectedType))
                {
                    var ownerInfo = currentTypeFields.FirstOrDefault(info=>info.FieldType == fieldInfo.ReflectedType);
                    if(ownerInfo != null)
                        fieldContainer = ownerInfo.GetValue(Component);
                }
                else
                {
                    fieldContainer = Component;
                }
                        
                if(fieldContainer == null)
                {
                    Debug.LogError($"{this} failed to find container {fieldInfo.ReflectedType} for field {fieldInfo.Name}!");
                    return null;
                }

                _localCachedFieldContainer = fieldContainer;
            }

            return _localCachedFieldContainer;
        }

        /// <summary>
        /// Level 0 leaves the field untouched. Conversion or reflection errors are logged rather
        /// than thrown, so one bad attribute does not stop the rest.
        /// </summary>
        public void Apply(int level, AbilityType abilityType)
        {
            if(level == 0)
                return;

            if(!IsValid())
                return;

            try
            {
                var fieldInfo = GetField();
                var calculatedValue = Calculate(level, abilityType);
                // Calculate returns a boxed int or float; ChangeType converts it to the field's
                // exact type before SetValue.
                var convertedValue = Convert.ChangeType(calculatedValue, fieldInfo.FieldType);

                fieldInfo.SetValue(GetFieldContainer(), convertedValue);
            }
            catch(Exception ex)
            {
                Debug.LogErrorFormat("Failed to apply simple ability attribute, component:'{0}', type:'{1}' field: '{2}'\n{3}", Component.name, Type, FieldName, ex);
            }
        }

        /// <summary>
        /// Int fields are computed in float and truncated by the cast, so a result of 13.8 becomes
        /// 13. Any other field is unboxed as float, so it must hold a float for that cast to
        /// succeed.
        /// </summary>
        public object Calculate(int level, AbilityType abilityType)
        {
            if(!IsValid())
                return 0;

            var fieldInfo = GetField();
            var value = GetValue();

            if(fieldInfo.FieldType == typeof(int))
            {
                var valueInt = (int) value;
                return (int)AttributeFormulas.CalculateResult(valueInt, level, Type, abilityType);
            }

            var valueFloat = (float) value;
            return AttributeFormulas.CalculateResult(valueFloat, level, Type, abilityType);
        }

        public bool IsValid()
        {
            return Component != null && !string.IsNullOrEmpty(FieldName);
        }

        public object GetValue()
        {
            if(!IsValid())
                return null;

            var fieldInfo = GetField();
            return fieldInfo.GetValue(GetFieldContainer());
        }

        /// <summary>
        /// The key includes the component's object name, so same-typed components on differently
        /// named objects get separate cache entries.
        /// </summary>
        private string GetHash()
        {
            return Component.GetType().AssemblyQualifiedName + Component.name + Type + FieldName;
        }

        /// <summary>
        /// Resolution order is the local cache, then the static cache by key, then a search by name
        /// through the component type's fields.
        /// </summary>
        private FieldInfo GetField()
        {
            if(_localCachedFieldInfo != null)
            {
                return _localCachedFieldInfo;
            }

            var hash = GetHash();
            if(CachedFields.ContainsKey(hash))
            {
                _localCachedFieldInfo = CachedFields[hash];
                return _localCachedFieldInfo;
            }

            var componentType = Component.GetType();
            var currentTypeFields = GetTypeFieldInfos(componentType);

            var fieldInfo = currentTypeFields.FirstOrDefault(info => info.Name == FieldName);
            if(fieldInfo == null)
            {
                Debug.LogError(this + " failed to find field!");
                return null;
            }

            CachedFields[hash] = fieldInfo;
            return fieldInfo;
        }

        public override string ToString()
        {
            return string.Format("Type: {0}, Component: {1}, FieldName: {2}", Type, Component, FieldName);
        }
    }

    public class SimpleAbilityAttributes : MonoBehaviour
    {
        public List<SimpleAbilityAttribute> Attributes;
        public event Action Applied;
        private bool _wasApplied = false;
        private AbilityType _abilityType;

        /// <summary>
        /// Reads the ability type once from a BaseAbility on the same object; without one,
        /// AbilityType.None is used for the formula lookup.
        /// </summary>
        void Awake()
        {
            var ability = GetComponent<BaseAbility>();
            _abilityType = ability == null ? AbilityType.None : ability.Type;
        }

        /// <summary>
        /// Refuses prefab assets, whose scene build index is -1, and repeat calls. Each formula
        /// starts from the field's current value, so a second pass would scale values that are
        /// already scaled.
        /// </summary>
        public void Apply(int level)
        {
            if(gameObject.scene.buildIndex == -1)
            {
                Debug.LogErrorFormat("Attempted to apply simple attributes on {0} with scene build index -1 (prefab)!",gameObject.name);
                return;
            }

            if(_wasApplied)
            {
                Debug.LogErrorFormat("Apply called more than once on {0}!!",gameObject.name);
                return;
            }

            foreach(var attribute in Attributes)
            {
                // Invalid attributes are skipped here, and the attribute's own Apply checks again.
                if(!attribute.IsValid())
                    continue;

                attribute.Apply(level, _abilityType);
            }

            // Set only after every attribute has been processed, then Applied fires.
            _wasApplied = true;
            Applied.SafeInvoke();
        }
    }
}
