using System;
using MideRel.Configuration.Data.Interfaces;

namespace MideRel.Configuration.Interfaces
{
    public interface IConfigurationManager
    {
        IConfigurationSettingsData ConfigurationSource { get; }

        T GetConfiguration<T>() where T : class, IConfigurable;

        object GetConfiguration(Type configurationType);
    }
}
