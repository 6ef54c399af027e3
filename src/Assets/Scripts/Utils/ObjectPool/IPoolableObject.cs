namespace Assets.Scripts.Utils.ObjectPool
{
    // An object that an ObjectPool creates: it is told which pool it belongs to so it can go back to it.
    public interface IPoolableObject<T> where T : PoolableMonoBehaviour<T>
    {
        void Created(ObjectPool<T> pool);
    }
}
