using Assets.Scripts.Utils.ObjectPool;
using UnityEngine;

namespace Assets.Scripts.Utils
{
    // A component an ObjectPool hands out: Recycle gives it back to the pool it came from (or destroys it if no
    // pool made it); ResetObject clears its state whenever it goes back.
    public abstract class PoolableMonoBehaviour<T> : MonoBehaviour where T : PoolableMonoBehaviour<T>
    {
        protected ObjectPool<T> _ownerPool;

        public void Created(ObjectPool<T> pool)
        {
            _ownerPool = pool;
        }

        public void Recycle()
        {
            if (_ownerPool == null)
            {
                Destroy(gameObject);
                return;
            }

            _ownerPool.Recycle((T)this);
        }

        internal void ResetForPool()
        {
            ResetObject();
        }

        protected abstract void ResetObject();
    }
}
