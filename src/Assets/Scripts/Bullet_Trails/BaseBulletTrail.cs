/*
 * Pooled bullet-trail base class: subclasses implement Fire, and the pool's creation hook is
 * routed to the inherited Created method.
 */
using Assets.Scripts.Utils;
using Assets.Scripts.Utils.ObjectPool;
using UnityEngine;

namespace Assets.Scripts
{
    public abstract class BaseBulletTrail : PoolableMonoBehaviour<BaseBulletTrail>, IPoolableObject<BaseBulletTrail>
    {
        public abstract void Fire(Vector3 start, Vector3 target, bool isRemoteProjectile);

        /// <summary>
        /// Explicit interface implementation that forwards the pool's creation call to the
        /// inherited Created.
        /// </summary>
        void IPoolableObject<BaseBulletTrail>.Created(ObjectPool<BaseBulletTrail> pool)
        {
            Created(pool);
        }
    }
}
