/*
 * Provides reflection helpers that find the simulation decorators in an assembly.
 * RetrieveSimulations collects the concrete classes among the assembly's types that implement
 * ISimulationDecorator. The generic check rejects a class type argument, so the target can only be
 * an interface.
 */
namespace Simulation.Base.Helper;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Interfaces;

public static class AssemblyLoaderHelper
{
    /// <summary>
    /// ToArray materializes the lazy query below, so the assembly's types are scanned once per
    /// call.
    /// </summary>
    public static Type[] RetrieveSimulations(this Assembly assembly)
    {
        return assembly.GetConcreteTypeThatImplementInterface<ISimulationDecorator>().ToArray();
    }

    public static bool IsConcreteClassThatImplementInterface(this Type currentType, Type targetInterface)
    {
        if (currentType.IsClass == false)
        {
            return false;
        }

        if (currentType.IsAbstract)
        {
            return false;
        }

        // GetInterfaces also returns interfaces inherited from base classes and other interfaces,
        // so indirect implementers match too.
        if (currentType.GetInterfaces().Contains(targetInterface))
        {
            return true;
        }

        return false;
    }

    public static bool IsConcreteClassThatImplementInterface<T>(this Type currentType)
        where T : class
    {
        // The class constraint still admits interfaces; a class argument throws
        // InvalidOperationException instead of being tested.
        return typeof(T).IsClass
            ? throw new InvalidOperationException()
            : currentType.IsConcreteClassThatImplementInterface(typeof(T));
    }

    public static IEnumerable<Type> GetConcreteTypeThatImplementInterface<T>(this Assembly assembly)
        where T : class
    {
        return assembly.GetTypes().Where(t => t.IsConcreteClassThatImplementInterface<T>());
    }
}
