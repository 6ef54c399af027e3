/*
 * Fills marked properties of an object with configuration objects by reflection. Inject walks the
 * target's public instance properties, and for each one carrying ConfigurationInjectAttribute it
 * asks the IConfigurationManager for a configuration of the property's declared type and sets it
 * through the setter. A marked property with no setter, or one for which the manager returns null,
 * throws InvalidOperationException. Properties set before that point keep their new values. A null
 * target is ignored.
 */
using System;
using System.Reflection;
using MideRel.Configuration.Attributes;
using MideRel.Configuration.Interfaces;
using MideRel.Ioc;
using MideRel.Utils;

namespace MideRel.Configuration.Concrete
{
    public class ConfigurationInjector : IPropertyInjector
    {
        #region Static finals

        private const string UNABLE_TO_CREATE_WRONG_CONFIGURATION_FORMAT = "Configuration injection was requested for non settable property {0} in class {1}";
        private const string UNABLE_TO_CREATE_NO_CONFIGURATION_FORMAT = "Unable to inject configuration of type {0} to calss {1} on property {2}";

        #endregion

        #region Private members

        private readonly IConfigurationManager _configurationSource;

        #endregion

        #region C'Tor

        public ConfigurationInjector(IConfigurationManager configurationSource)
        {
            // The null check makes the later _configurationSource test in Inject unreachable for
            // instances built through this constructor.
            ArgumentValidator.AssertNotNull(configurationSource, "configurationSource");
            _configurationSource = configurationSource;
        }

        #endregion

        #region IInjector interface implementation

        public void Inject(object injectionTarget)
        {
            if (injectionTarget == null || _configurationSource == null)
            {
                return;
            }

            var targetType = injectionTarget.GetType();
            PropertyInfo[] propertyInfos = targetType.GetProperties(BindingFlags.Public | BindingFlags.Instance);

            foreach (PropertyInfo propertyInfo in propertyInfos)
            {
                object[] configurationInjectAttribute = propertyInfo.GetCustomAttributes(typeof(ConfigurationInjectAttribute), false);
                // Properties without the attribute are skipped, so only opted-in properties are
                // ever written.
                if (configurationInjectAttribute.Length <= 0)
                {
                    continue;
                }

                MethodInfo setMethod = null;

                // GetSetMethod() returns only a public setter. Retrying with nonPublic true lets a
                // public property with a private setter be injected too.
                if (propertyInfo.CanWrite)
                {
                    // can be with a private modifier
                    setMethod = propertyInfo.GetSetMethod() ?? propertyInfo.GetSetMethod(true);
                }

                // This is reached for read-only properties, which cannot be injected.
                if (setMethod == null)
                {
                    throw new InvalidOperationException(string.Format(UNABLE_TO_CREATE_WRONG_CONFIGURATION_FORMAT, propertyInfo.Name, targetType.FullName));
                }

                // The lookup uses the declared property type. ConfigurationManager returns null
                // for a type that fails its IConfigurable check, and that ends in the exception
                // below.
                object configuration = _configurationSource.GetConfiguration(propertyInfo.PropertyType);
                if (configuration == null)
                {
                    throw new InvalidOperationException(string.Format(UNABLE_TO_CREATE_NO_CONFIGURATION_FORMAT, propertyInfo.PropertyType.FullName, targetType.FullName, propertyInfo.Name));
                }

                // MethodInfo.Invoke can call the non-public setter found above.
                setMethod.Invoke(injectionTarget, new[] { configuration });
            }
        }

        #endregion
    }
}
