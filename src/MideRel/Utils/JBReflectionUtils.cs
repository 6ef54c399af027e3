using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace MideRel.Utils
{
    public static class JBReflectionUtils
    {
        // True when the type is, inherits or implements the base type.
        public static bool IsDerivingFrom(this Type type, Type baseType)
        {
            if (type == null || baseType == null)
            {
                return false;
            }

            return baseType.IsAssignableFrom(type);
        }

        // Every type in the loaded assemblies that inherits or implements T (T itself excluded).
        public static List<Type> FindDerivedTypes<T>()
        {
            Type baseType = typeof(T);
            var derivedTypes = new List<Type>();

            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (Type type in GetLoadableTypes(assembly))
                {
                    if (type != baseType && type.IsDerivingFrom(baseType))
                    {
                        derivedTypes.Add(type);
                    }
                }
            }

            return derivedTypes;
        }

        private static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException exception)
            {
                return exception.Types.Where(type => type != null);
            }
        }
    }
}
