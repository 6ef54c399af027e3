using System;

namespace MideRel.Ioc
{
    public interface IIocContainer
    {
        void Register<T, TConcrete>() where TConcrete : class, T;

        void Register(Type sourceType, Type concreteType);

        void Register<T, TConcrete>(TConcrete concreteInstance) where TConcrete : class, T;

        T Get<T>();

        void RegisterPropertyInjector(IPropertyInjector injector);
    }
}
