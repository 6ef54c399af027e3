namespace MideRel.Configuration.Interfaces
{
    // Marks a settings class kept per deployment in ConfigurationSettings and served by the configuration manager.
    public interface IConfigurable
    {
    }
}
