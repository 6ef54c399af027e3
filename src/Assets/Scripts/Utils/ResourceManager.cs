/*
 * Loads every TConcrete prefab under a Resources folder once in the constructor and indexes each
 * by its IResource Type key. Later calls only read that dictionary to return a prefab or a new
 * instance of it.
 */
using System.Collections.Generic;
using Assets.Scripts.Interfaces;
using UnityEngine;

namespace Assets.Scripts.Utils
{
    public class ResourceManager<TType, TConcrete> where TConcrete : MonoBehaviour, IResource<TType>
    {
        private readonly Dictionary<TType, TConcrete> _prefabs;

        public ResourceManager(string resourceDirectory)
        {
            TConcrete[] resources = Resources.LoadAll<TConcrete>(resourceDirectory);
            if (resources == null || resources.Length == 0)
            {
                Debug.LogErrorFormat("ResourceManager: No concrete prefabs of type '{0}' found in directory '{1}'.", typeof(TConcrete), resourceDirectory);
                return;
            }

            _prefabs = new Dictionary<TType, TConcrete>(resources.Length);
            foreach (TConcrete resourcePrefab in resources)
            {
                // When keys repeat, the first prefab loaded is kept and later ones are logged and
                // skipped.
                if (_prefabs.ContainsKey(resourcePrefab.Type))
                {
                    Debug.LogError(GetType() + " already has key of type " + resourcePrefab.Type);
                    continue;
                }

                _prefabs.Add(resourcePrefab.Type, resourcePrefab);
            }
        }

        public TConcrete Instantiate(TType type)
        {
            if (type == null)
            {
                return null;
            }

            TConcrete prefab = GetPrefab(type);
            // Uses UnityEngine.Object's bool conversion, so a missing or destroyed prefab yields
            // null.
            return prefab ? Object.Instantiate(prefab) : null;
        }

        public TConcrete GetPrefab(TType type)
        {
            // This is null when the constructor found no prefabs, so lookups return null instead
            // of throwing.
            if (_prefabs == null)
            {
                return null;
            }

            TConcrete value;
            return _prefabs.TryGetValue(type, out value) ? value : null;
        }
    }
}
