/*
 * Overrides serialized component values on prefabs from JSON keyed by enum name. LoadRawData
 * keeps, for each name of TType, the entry whose key is the data prefix plus that name. A
 * coroutine then applies each JSON to the matching prefab when remote asset loading is enabled,
 * walking the JSON tree recursively by game object and component names. Because the prefabs
 * themselves change, later InstansiateResource calls produce instances carrying the loaded values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Configurations;
using Assets.Scripts.Interfaces;
using Assets.Scripts.Utils;
using CobraNewtonsoft.Json;
using CobraNewtonsoft.Json.Linq;
using MideRel.Configuration.Concrete;
using MideRel.Configuration.Data;
using MideRel.Utils;
using RSG;
using UnityEngine;

namespace Assets.Scripts.Serialization
{
    public class GameObjectDeserializer<TType, TConcrete>
        where TConcrete : MonoBehaviour, IResource<TType>
    {
        private readonly ResourceManager<TType, TConcrete> _resourceManager;
        private readonly string _dataPrefix;

        private readonly Dictionary<TType, string> _typeJsons =
            new Dictionary<TType, string>();

        public GameObjectDeserializer(ResourceManager<TType, TConcrete> resourceManager, string dataPrefix)
        {
            _resourceManager = resourceManager;
            _dataPrefix = dataPrefix;
        }

        public IPromise LoadRawData(Dictionary<string, string> rawJsonData)
        {
            var promise = new Promise();
            // Each call replaces earlier data; enum names without a key in rawJsonData are left
            // out, so their prefabs keep their current values.
            _typeJsons.Clear();

            var enumType = typeof (TType);
            var enumNames = Enum.GetNames(enumType);

            foreach (var abilityName in enumNames)
            {
                var fileName = _dataPrefix + abilityName;
                string abilityRawJson;

                if (!rawJsonData.TryGetValue(fileName, out abilityRawJson))
                {
                    continue;
                }

                _typeJsons.Add((TType) Enum.Parse(enumType, abilityName), abilityRawJson);
            }

            // The coroutine has no yield before resolving, so Unity runs it within StartCoroutine
            // and the promise is resolved before this method returns.
            JBMonoHelper.HelperGameObject.StartCoroutine(ApplyAllLoadedData(promise));

            return promise;
        }

        private IEnumerator ApplyAllLoadedData(Promise promise)
        {
            var configurationManager = new ConfigurationManager(ConfigurationSettings.Instance.Data);
            var sharedConfiguration = configurationManager.GetConfiguration<SharedConfiguration>();

            // When remote loading is off, the JSON is kept but not applied, and the promise still
            // resolves.
            if (sharedConfiguration.LoadAssetsRemotely)
            {
                foreach (var kv in _typeJsons)
                {
                    if (string.IsNullOrEmpty(kv.Value))
                    {
                        continue;
                    }

                    var prefab = _resourceManager.GetPrefab(kv.Key);
                    ApplyAbilityJson(prefab.gameObject, kv.Value);
                }
            }

            promise.Resolve();

            yield break;
        }


        public TConcrete InstansiateResource(TType type)
        {
            var prefab = _resourceManager.GetPrefab(type);
            var resource = UnityEngine.Object.Instantiate(prefab);

            return resource;
        }

        private static void ApplyAbilityJson(GameObject abilityGameObject, string jsonToApply)
        {
            // The returned promise is not kept, so the outer promise does not wait for Populate to
            // run.
            JsonUtil.DeserializeAsync<JContainer>(jsonToApply)
                .Then(container =>
                {
                    Populate(abilityGameObject, container);
                });
        }

        private static void Populate(GameObject abilityGameObject, JContainer container)
        {
            var gameObjectName = abilityGameObject.name;
            // A JSON whose gameObjectId differs from the object's name is ignored, for the root
            // and for each child alike.
            var gameObjectId = (string) container["gameObjectId"];

            if (gameObjectName != gameObjectId)
            {
                return;
            }

            var componentsList = container["components"] as JArray;
            if (componentsList != null)
            {
                foreach (var childCompoenent in componentsList)
                {
                    // Each array element is an object whose first property names the component
                    // type and holds its field values, so {"Health": {"max": 100}} populates the
                    // Health component.
                    var compoentProperty = (JProperty) childCompoenent.First;
                    var componentName = compoentProperty.Name;

                    // A lookup by type name returns the first matching component; missing ones are
                    // logged and skipped.
                    var component = abilityGameObject.GetComponent(componentName);
                    if (component == null)
                    {
                        Debug.LogWarningFormat("Failed to find component {0} in {1}!", componentName,
                            abilityGameObject);
                        continue;
                    }

                    // PopulateObject sets only the members present in the JSON and leaves the
                    // others as they were.
                    JsonConvert.PopulateObject(compoentProperty.Value.ToString(), component);
                }
            }

            var children = container["children"];
            if (children == null)
            {
                return;
            }

            foreach (JContainer childContainer in children)
            {
                var childGameObjectId = (string) childContainer["gameObjectId"];

                // Find searches by name or slash path below this transform, and each match
                // recurses with the same rules.
                var childTransform = abilityGameObject.transform.Find(childGameObjectId);
                if (childTransform == null)
                {
                    Debug.LogWarningFormat("Failed to find child gameobject {0} in {1}!", childGameObjectId,
                        abilityGameObject.name);
                    continue;
                }

                Populate(childTransform.gameObject, childContainer);
            }
        }

        private string GetResourceJson(TType type)
        {
            string resourceJson;
            if (_typeJsons.TryGetValue(type, out resourceJson))
            {
                return resourceJson;
            }

            return null;
        }
    }
}
