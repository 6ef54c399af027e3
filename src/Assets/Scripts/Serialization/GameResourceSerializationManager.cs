using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Abilities;
using Assets.Scripts.Managers;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using Assets.Scripts.Weapons;
using MideRel.Utils;
using RSG;
using UnityEngine;

namespace Assets.Scripts.Serialization
{
    /// <summary>
    /// Instantiates the game's units, abilities and spawnables from their resource prefabs, after applying the balancing
    /// data of the game resources version the server runs (LoadVersion). A version's data is one JSON object in the
    /// configuration repository (SharedConfiguration.ConfigurationJsonRepositoryUrl/{version}.json) mapping data names
    /// ("Units/Tank", "Abilities/Jump", "Spawnables/Mine", "AbilityFormulas") to the JSON of each.
    /// </summary>
    public static class GameResourceSerializationManager
    {
        private const string UnitsDataPrefix = "Units/";
        private const string AbilitiesDataPrefix = "Abilities/";
        private const string SpawnablesDataPrefix = "Spawnables/";
        private const string AbilityFormulasDataName = "AbilityFormulas";

        private static readonly GameObjectDeserializer<UnitType, BaseUnit> UnitDeserializer =
            new GameObjectDeserializer<UnitType, BaseUnit>(GameResourceManager.UnitResourceManager, UnitsDataPrefix);

        private static readonly GameObjectDeserializer<AbilityType, BaseAbility> AbilityDeserializer =
            new GameObjectDeserializer<AbilityType, BaseAbility>(GameResourceManager.AbilityResourceManager, AbilitiesDataPrefix);

        private static readonly GameObjectDeserializer<SpawnableType, BaseSpawnable> SpawnableDeserializer =
            new GameObjectDeserializer<SpawnableType, BaseSpawnable>(GameResourceManager.SpawnablesResourceManager, SpawnablesDataPrefix);

        /// <summary>
        /// The game resources version whose data was applied (sent to the clients in the handshake).
        /// </summary>
        public static string CurrentVersion { get; private set; }

        public static IPromise LoadVersion(string version)
        {
            if (version == CurrentVersion)
            {
                var resolved = new Promise();
                resolved.Resolve();
                return resolved;
            }

            var promise = new Promise<Dictionary<string, string>>();
            JBMonoHelper.HelperGameObject.StartCoroutine(DownloadVersion(version, promise));
            return promise
                .Then(rawJsonData => ApplyRawData(version, rawJsonData));
        }

        public static BaseUnit InstansiateUnit(UnitType unitType)
        {
            return Instansiate(unitType, GameResourceManager.UnitResourceManager.GetPrefab(unitType), UnitDeserializer.InstansiateResource);
        }

        public static BaseAbility InstansiateAbility(AbilityType abilityType)
        {
            return Instansiate(abilityType, GameResourceManager.AbilityResourceManager.GetPrefab(abilityType), AbilityDeserializer.InstansiateResource);
        }

        public static BaseSpawnable InstansiateSpawnable(SpawnableType spawnableType)
        {
            return Instansiate(spawnableType, GameResourceManager.SpawnablesResourceManager.GetPrefab(spawnableType), SpawnableDeserializer.InstansiateResource);
        }

        private static TConcrete Instansiate<TType, TConcrete>(TType type, TConcrete prefab, Func<TType, TConcrete> instansiate)
            where TConcrete : MonoBehaviour
        {
            if (prefab == null)
            {
                Debug.LogErrorFormat("No {0} resource of type {1}", typeof(TConcrete).Name, type);
                return null;
            }

            return instansiate(type);
        }

        private static IEnumerator DownloadVersion(string version, Promise<Dictionary<string, string>> promise)
        {
            var repositoryUrl = StaticConfigurationManager.SharedConfiguration.ConfigurationJsonRepositoryUrl;
            if (string.IsNullOrEmpty(repositoryUrl))
            {
                Debug.LogWarningFormat("No configuration repository to load game resources version {0} from", version);
                promise.Resolve(new Dictionary<string, string>());
                yield break;
            }

            var url = string.Format("{0}/{1}.json", repositoryUrl.TrimEnd('/'), version);
            using (var www = new WWW(url))
            {
                yield return www;

                if (!string.IsNullOrEmpty(www.error))
                {
                    promise.Reject(new Exception(string.Format("Failed to load game resources version {0} from {1}: {2}", version, url, www.error)));
                    yield break;
                }

                Dictionary<string, string> rawJsonData;
                try
                {
                    rawJsonData = JsonUtil.Deserialize<Dictionary<string, string>>(www.text) ?? new Dictionary<string, string>();
                }
                catch (Exception exception)
                {
                    promise.Reject(exception);
                    yield break;
                }

                promise.Resolve(rawJsonData);
            }
        }

        private static IPromise ApplyRawData(string version, Dictionary<string, string> rawJsonData)
        {
            string abilityFormulasJson;
            if (rawJsonData.TryGetValue(AbilityFormulasDataName, out abilityFormulasJson))
            {
                AbilityFormulasConfiguration.LoadFromJson(abilityFormulasJson);
            }

            return Promise.All(
                    UnitDeserializer.LoadRawData(rawJsonData),
                    AbilityDeserializer.LoadRawData(rawJsonData),
                    SpawnableDeserializer.LoadRawData(rawJsonData))
                .Then(() => { CurrentVersion = version; });
        }
    }
}
