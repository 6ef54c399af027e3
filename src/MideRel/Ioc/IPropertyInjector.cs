namespace MideRel.Ioc
{
    // Sets the properties of an object that the container creates or is given.
    public interface IPropertyInjector
    {
        void Inject(object injectionTarget);
    }
}
