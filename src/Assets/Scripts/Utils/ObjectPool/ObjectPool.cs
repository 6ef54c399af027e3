using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Utils.ObjectPool
{
    // Instances of one prefab, reused instead of instantiated and destroyed: Get hands out an idle instance (or a
    // new one), active; Recycle resets it and keeps it, inactive, under the pool's container for the next Get.
    // One pool per prefab (GetOrCreatePool); a pool whose container was destroyed with its scene is made anew.
    public class ObjectPool<T> where T : PoolableMonoBehaviour<T>
    {
        private const int DEFAULT_INITIAL_SIZE = 5;

        private static readonly Dictionary<T, ObjectPool<T>> Pools = new Dictionary<T, ObjectPool<T>>();

        private readonly T _prefab;
        private readonly Stack<T> _idleInstances = new Stack<T>();
        private readonly HashSet<T> _usedInstances = new HashSet<T>();
        private GameObject _container;

        private ObjectPool(T prefab, int initialSize)
        {
            _prefab = prefab;

            for (int i = 0; i < initialSize; i++)
            {
                T instance = CreateInstance();
                instance.gameObject.SetActive(false);
                _idleInstances.Push(instance);
            }
        }

        public GameObject Container
        {
            get
            {
                if (_container == null)
                {
                    _container = new GameObject(string.Format("{0} Pool", _prefab != null ? _prefab.name : typeof(T).Name));
                }

                return _container;
            }
        }

        public int UsedInstanceCount
        {
            get
            {
                _usedInstances.RemoveWhere(instance => instance == null);
                return _usedInstances.Count;
            }
        }

        public static ObjectPool<T> GetOrCreatePool(T prefab, int initialSize = DEFAULT_INITIAL_SIZE)
        {
            ObjectPool<T> pool;
            if (Pools.TryGetValue(prefab, out pool) && pool._container != null)
            {
                return pool;
            }

            pool = new ObjectPool<T>(prefab, initialSize);
            Pools[prefab] = pool;
            return pool;
        }

        public T Get()
        {
            T instance = null;
            while (_idleInstances.Count > 0 && instance == null)
            {
                instance = _idleInstances.Pop();
            }

            if (instance == null)
            {
                instance = CreateInstance();
            }

            _usedInstances.Add(instance);
            instance.gameObject.SetActive(true);
            return instance;
        }

        public void Recycle(T instance)
        {
            if (instance == null || _idleInstances.Contains(instance))
            {
                return;
            }

            _usedInstances.Remove(instance);
            instance.ResetForPool();
            instance.gameObject.SetActive(false);
            _idleInstances.Push(instance);
        }

        // Destroys every instance this pool made, idle or in use; the pool stays usable.
        public void Clean()
        {
            foreach (T instance in _idleInstances)
            {
                DestroyInstance(instance);
            }

            foreach (T instance in _usedInstances)
            {
                DestroyInstance(instance);
            }

            _idleInstances.Clear();
            _usedInstances.Clear();
        }

        private T CreateInstance()
        {
            T instance = Object.Instantiate(_prefab, Container.transform);
            instance.Created(this);
            return instance;
        }

        private static void DestroyInstance(T instance)
        {
            if (instance != null)
            {
                Object.Destroy(instance.gameObject);
            }
        }
    }
}
