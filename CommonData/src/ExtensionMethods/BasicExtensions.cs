/*
 * Reflection helpers that find concrete classes implementing a given interface, from a single type
 * up to every type in an assembly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace ExtensionMethods
{
    public static class BasicExtensions
    {
        public static bool IsConcreteClassThatImplementInterface(this Type currentType, Type targetInterface)
        {
            if (!currentType.IsClass)
            {
                return false;
            }

            if (currentType.IsAbstract)
            {
                return false;
            }
            // GetInterfaces also returns interfaces inherited from base classes and other
            // interfaces, so indirect implementation counts.
            return currentType.GetInterfaces().Contains(targetInterface);
        }

        public static bool IsConcreteClassThatImplementInterface<T>(this Type currentType) where T : class
        {
            // Class type arguments are rejected, so only non-class reference types such as
            // interfaces get past this check.
            if (typeof(T).IsClass)
            {
                throw new InvalidOperationException();
            }
            return IsConcreteClassThatImplementInterface(currentType, typeof(T));
        }

        public static IEnumerable<Type> GetConcreteTypeThatImplementInterface<T>(this Assembly assembly) where T : class
        {
            return assembly.GetTypes().Where(t => t.IsConcreteClassThatImplementInterface<T>());
        }
    }
}
