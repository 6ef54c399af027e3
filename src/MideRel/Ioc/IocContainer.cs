/*
 * Dependency-injection container that maps requested types to concrete classes or to ready
 * instances and builds objects on demand. Get looks for a cached instance first. Otherwise it
 * picks the public constructor with the most parameters that can all be satisfied, resolves those
 * parameters recursively through the same lookup, creates the object with Activator, caches it,
 * and runs every registered property injector on it. Each requested type is therefore created at
 * most once per container and shared afterwards. Registered instances skip construction, but they
 * still pass through the property injectors at registration time.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using MideRel.Utils;

namespace MideRel.Ioc
{
    public class IocContainer : IIocContainer
    {
        #region Class Fields

        private const string WRONG_REGISTRATION = "Class {0} does not inherit/implement {1}";
        private const string UNABLE_TO_CREATE_NOT_REGISTERED_FORMAT = "Unable to create since {0} it is not registered";
        private const string UNABLE_TO_CREATE_NO_VALID_FORMAT = "Unable to create {0}, since there is no valid constructor";
        private const string UNABLE_TO_CREATE_DEPENDENCY_FORMAT = "Unable to construct {0}, since dependency {1} is not registered";

        /// <summary>
        /// Maps each requested type to the concrete class to build for it.
        /// </summary>
        protected readonly IDictionary<Type, Type> _registeredTypes = new Dictionary<Type, Type>();
        /// <summary>
        /// Cache keyed by the requested type, not the concrete class: registering IA and IB both to
        /// class C yields two separate C instances.
        /// </summary>
        protected readonly IDictionary<Type, object> _createdConcretes = new Dictionary<Type, object>();

        protected readonly IList<IPropertyInjector> _propertyInjectors = new List<IPropertyInjector>();
        #endregion

        #region Constructors

        public IocContainer()
        {
        }

        #endregion

        #region Public Members

        public void Register<T, TConcrete>() where TConcrete : class, T
        {
            Register(typeof(T), typeof(TConcrete));
        }

        public void Register(Type sourceType, Type concreteType)
        {
            ArgumentValidator.AssertNotNull(sourceType, "sourceType");
            ArgumentValidator.AssertNotNull(concreteType, "concreteType");

            // The concrete type must be a class that IsDerivingFrom accepts as deriving from the
            // requested type; otherwise registration throws.
            if (!concreteType.IsClass || !concreteType.IsDerivingFrom(sourceType))
            {
                throw new InvalidOperationException(string.Format(WRONG_REGISTRATION, concreteType.FullName, sourceType.FullName));
            }

            Type registeredType;
            if (!_registeredTypes.TryGetValue(sourceType, out registeredType))
            {
                _registeredTypes.Add(sourceType, concreteType);
            }
            else
            {
                // Override previous registration
                registeredType = concreteType;
                // A later registration replaces the mapping, but a type that was already resolved
                // keeps returning its cached instance, because GetObject checks the cache first.
                _registeredTypes[sourceType] = registeredType;
            }
        }

        public void Register<T, TConcrete>(TConcrete concreteInstance) where TConcrete : class, T
        {
            ArgumentValidator.AssertNotNull(concreteInstance, "concreteInstance");

            // Only injectors registered before this call run on the instance; injectors added
            // later never see it.
            Type interfaceType = typeof(T);

            // Inject Dependencies
            InjectProperties(concreteInstance);

            object instance;
            // A later instance for the same type replaces the earlier one, which this container
            // then no longer hands out.
            if (!_createdConcretes.TryGetValue(interfaceType, out instance))
            {
                _createdConcretes.Add(interfaceType, concreteInstance);
            }
            else
            {
                // Just override, no investigation as to why there already was an instance.
                _createdConcretes[interfaceType] = concreteInstance;
            }
        }

        public T Get<T>()
        {
            // Unregistered types surface here as an InvalidOperationException.
            return (T)GetObject(typeof(T));
        }

        public void RegisterPropertyInjector(IPropertyInjector injector)
        {
            ArgumentValidator.AssertNotNull(injector, "injector");
            // The same injector is added only once, so it runs once per target.
            if (_propertyInjectors.Contains(injector))
            {
                return;
            }

            _propertyInjectors.Add(injector);
        }
        #endregion

        #region Private Members

        private object GetObject(Type sourceType)
        {
            if (sourceType == null)
            {
                return null;
            }

            object instance;
            if (_createdConcretes.TryGetValue(sourceType, out instance))
            {
                return instance;
            }

            Type registeredConcrete;
            if (!_registeredTypes.TryGetValue(sourceType, out registeredConcrete))
            {
                throw new InvalidOperationException(string.Format(UNABLE_TO_CREATE_NOT_REGISTERED_FORMAT, sourceType.FullName));
            }

            object[] constructorDependencies = GetConstructorDependencies(registeredConcrete);
            instance = Activator.CreateInstance(registeredConcrete, constructorDependencies);

            // Cached before properties are injected, so an injector that resolves the same type
            // receives this instance instead of building another.
            _createdConcretes.Add(sourceType, instance);

            // Inject Dependencies
            InjectProperties(instance);

            return instance;
        }

        private void InjectProperties(object injectionTarget)
        {
            if (injectionTarget == null)
            {
                return;
            }

            // Injectors run in the order they were registered.
            foreach(var propInjector in _propertyInjectors)
            {
                propInjector.Inject(injectionTarget);
            }
        }

        private object[] GetConstructorDependencies(Type concreteType)
        {
            ConstructorInfo validConstructor = GetValidConstructor(concreteType);
            if (validConstructor == null)
            {
                throw new InvalidOperationException(string.Format(UNABLE_TO_CREATE_NO_VALID_FORMAT, concreteType.FullName));
            }

            ParameterInfo[] parameters = validConstructor.GetParameters();
            // GetValidConstructor guarantees that each parameter is resolvable or optional, so one
            // argument is added per parameter.
            List<object> constructorDependencies = new List<object>();

            foreach (var parameter in parameters)
            {
                try
                {
                    // Resolvable types are built even when the parameter is optional; unresolvable
                    // optional parameters get their declared default value.
                    if (CouldHaveInstance(parameter.ParameterType))
                    {
                        constructorDependencies.Add(GetObject(parameter.ParameterType));
                    }
                    else if( parameter.IsOptional)
                    {
                        constructorDependencies.Add(parameter.DefaultValue);
                    }
                }
                catch(Exception ex)
                {
                    // Any failure in a nested resolution is rewrapped naming both the type being
                    // built and the dependency, with the original failure kept as the inner
                    // exception.
                    throw new InvalidOperationException(string.Format(UNABLE_TO_CREATE_DEPENDENCY_FORMAT, concreteType.FullName, parameter.ParameterType.FullName), ex);
                }
            }

            return constructorDependencies.ToArray();
        }

        private ConstructorInfo GetValidConstructor(Type concreteType)
        {
            ConstructorInfo[] constructors = concreteType.GetConstructors(BindingFlags.Public | BindingFlags.Instance);

            List<ConstructorInfo> constructorInfos = new List<ConstructorInfo>(constructors);
            // Sorts by descending parameter count; constructors with equal counts come in no set
            // order.
            constructorInfos.Sort(
                //First Constructor should be the most complex one
                (constructorA, constructorB) => -(constructorA.GetParameters().Length.CompareTo(constructorB.GetParameters().Length)));

            ConstructorInfo validConstructor = null;

            foreach (var constructorInfo in constructorInfos)
            {
                validConstructor = constructorInfo;
                ParameterInfo[] parametersInfos = constructorInfo.GetParameters();

                foreach (var parameter in parametersInfos)
                {
                    // CouldHaveInstance only checks that a mapping or instance exists, not that
                    // the dependency itself can be built; that failure appears later, during
                    // resolution.
                    if (!CouldHaveInstance(parameter.ParameterType) && !parameter.IsOptional)
                    {
                        validConstructor = null;
                        break;
                    }
                }

                if (validConstructor != null)
                {
                    break;
                }
            }

            // Example: with constructors (IA, IB) and (IA) and only IA registered, the
            // two-parameter constructor is rejected and (IA) is chosen. A public parameterless
            // constructor always qualifies, and null means no constructor did.
            return validConstructor;
        }

        private bool CouldHaveInstance(Type requestedType)
        {
            return _createdConcretes.ContainsKey(requestedType) || _registeredTypes.ContainsKey(requestedType);
        }
        #endregion
    }
}
