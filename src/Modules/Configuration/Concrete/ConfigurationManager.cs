/*
 * Gives typed and Type-based access to configurables held in an IConfigurationSettingsData source,
 * which is fixed at construction after a null check. The generic lookup passes straight through.
 * The Type-based lookup, used by ConfigurationInjector, first returns null for a null type or one
 * that fails the IConfigurable derivation check, then forwards to the source.
 */
using System;
using MideRel.Configuration.Data.Interfaces;
using MideRel.Configuration.Interfaces;
using MideRel.Utils;

namespace MideRel.Configuration.Concrete
{
    public class ConfigurationManager : IConfigurationManager
    {
        #region C'Tor

        public ConfigurationManager(IConfigurationSettingsData configurationSource)
        {
            ArgumentValidator.AssertNotNull(configurationSource, "configurationSource");
            ConfigurationSource = configurationSource;
        }

        #endregion

        #region IConfigurationsManager interface members

        public IConfigurationSettingsData ConfigurationSource { get; private set; }

        public T GetConfiguration<T>() where T : class, IConfigurable
        {
            return ConfigurationSource.GetConfigurable<T>();
        }

        public object GetConfiguration(Type configurationType)
        {
            // Returning null rather than throwing leaves the error to the caller.
            // ConfigurationInjector turns it into an InvalidOperationException that names the
            // property.
            if (configurationType == null || !JBReflectionUtils.IsDerivingFrom(configurationType, typeof(IConfigurable)))
            {
                return null;
            }

            return ConfigurationSource.GetConfigurable(configurationType);
        }

        #endregion
    }
}
