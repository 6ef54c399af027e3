namespace MideRel.Configuration.Interfaces
{
    // A configurable that applies its values somewhere (given the master configurable of its type).
    public interface IConfigurableApplier
    {
        void ApplyConfiguration(IConfigurable configurable);
    }
}
