namespace GalvoTro.Injection.Containers;

/// <summary>
/// The dependency injection container: registrations plus resolution.
/// </summary>
public interface IInjectionContainer : IInjectionContainerRegister, IDisposable
{
    /// <summary>
    /// Resolves the last registration of T; an unregistered concrete class is built with its
    /// constructor; an unregistered interface throws InjectionException.
    /// </summary>
    T Resolve<T>();

    /// <summary>
    /// Resolves concreteType (its registration if any, otherwise built with its constructor) as a T.
    /// </summary>
    T Resolve<T>(Type concreteType);

    /// <summary>
    /// Every registration of T, in registration order.
    /// </summary>
    IEnumerable<T> ResolveAll<T>();
}
