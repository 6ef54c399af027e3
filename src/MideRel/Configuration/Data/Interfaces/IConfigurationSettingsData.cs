using System;
using MideRel.Configuration.Interfaces;

namespace MideRel.Configuration.Data.Interfaces
{
    // The configurables of the current deployment, falling back to the master deployment's.
    public interface IConfigurationSettingsData
    {
        T GetConfigurable<T>() where T : class, IConfigurable;

        IConfigurable GetConfigurable(Type configurationType);
    }
}
