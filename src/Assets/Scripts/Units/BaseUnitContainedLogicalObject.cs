/*
 * Base for logic objects that belong to one BaseUnit, set at construction and read-only
 * afterwards; Dispose only forwards to the virtual OnDisposed hook, which does nothing unless a
 * subclass overrides it.
 */
namespace Assets.Scripts.Units
{
    using System;

    public abstract class BaseUnitContainedLogicalObject : IDisposable
    {
        protected BaseUnitContainedLogicalObject(BaseUnit owner)
        {
            this.Owner = owner;
        }

        public BaseUnit Owner { get; private set; }

        public void Dispose()
        {
            this.OnDisposed();
        }

        protected virtual void OnDisposed()
        {
            // no logic
        }
    }
}
