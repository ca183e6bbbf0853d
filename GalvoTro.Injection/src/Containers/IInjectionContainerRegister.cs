using GalvoTro.Injection.Configuration;

namespace GalvoTro.Injection.Containers;

/// <summary>
/// Registration side of the container, handed to the bootstrappers.
/// </summary>
public interface IInjectionContainerRegister
{
    /// <summary>
    /// Maps TService to TImpl. Registering a service again replaces it for Resolve; ResolveAll
    /// returns every registration. With no lifetime given the registration is a singleton: the
    /// libraries share one instance of what another library registered (the server proxy, the
    /// instrument, the features manager).
    /// </summary>
    void Register<TService, TImpl>(LifeTime lifeTime = LifeTime.Singleton) where TImpl : class, TService;

    /// <summary>
    /// Registers a concrete type as itself.
    /// </summary>
    void RegisterType<T>(LifeTime lifeTime = LifeTime.Singleton) where T : class;

    /// <summary>
    /// Wraps TService: resolving it returns a TDecorator whose constructor receives the decorated
    /// instance. Later decorators wrap earlier ones.
    /// </summary>
    void RegisterDecorator<TDecorator, TService>(LifeTime lifeTime) where TDecorator : class, TService;

    /// <summary>
    /// Registers each implementation type as a T, all returned by ResolveAll.
    /// </summary>
    void RegisterCollection<T>(Type[] implementations, LifeTime lifeTime);

    /// <summary>
    /// Registers an existing instance as a singleton; the container does not dispose it.
    /// </summary>
    void RegisterInstance<T>(T instance);

    /// <summary>
    /// As Register, and runs the initializer on each instance the container builds, before handing
    /// it out.
    /// </summary>
    void RegisterWithInitializer<TService, TImpl>(LifeTime lifeTime, Action<TService> initializer) where TImpl : class, TService;

    /// <summary>
    /// The container itself, for objects that resolve later.
    /// </summary>
    IInjectionContainer GetRegistrableContainer();
}
