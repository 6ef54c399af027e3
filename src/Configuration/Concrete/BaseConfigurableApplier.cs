/*
 * Lets an applier work with a typed configurable behind the untyped IConfigurableApplier entry
 * point. A null argument is rejected by ArgumentValidator, and a configurable of another type logs
 * an error and is skipped. Otherwise the cast object goes to the abstract typed overload.
 */
using MideRel.Configuration.Interfaces;
using MideRel.Utils;
using UnityEngine;

namespace MideRel.Configuration.Concrete
{
    public abstract class BaseConfigurableApplier<T> : IConfigurableApplier where T : class, IConfigurable
    {
        #region Public members

        public void ApplyConfiguration(IConfigurable configurable)
        {
            ArgumentValidator.AssertNotNull(configurable, "configurable");

            var realConfigurable = configurable as T;
            if (realConfigurable == null)
            {
                Debug.LogError($"Unable to cast provided configurable to desirable configurable type {typeof(T)}");
                return;
            }

            // Overload resolution picks ApplyConfiguration(T) because realConfigurable is typed as
            // T, so this does not recurse into the untyped method.
            ApplyConfiguration(realConfigurable);
        }

        #endregion Public members

        #region Protected members

        public abstract void ApplyConfiguration(T configurable);

        #endregion Protected members
    }
}
