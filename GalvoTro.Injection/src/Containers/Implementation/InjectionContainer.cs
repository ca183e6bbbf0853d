/*
 * Keeps registrations per service type in lists guarded by one lock, and builds objects by
 * reflection on demand. Register calls append; Resolve takes the last registration of a service
 * and ResolveAll every one, and both pass it through Decorate, which nests the service's
 * decorators around Instance. Instance caches singletons on their registration. Construct picks a
 * constructor and resolves each parameter through ResolveService again, carrying a path of the
 * types under construction to detect cycles. The IDisposable singletons the container builds are
 * recorded so Dispose can release them.
 */
using System.Reflection;
using GalvoTro.Injection.Configuration;
using GalvoTro.Injection.Exceptions;

namespace GalvoTro.Injection.Containers.Implementation;

/// <summary>
/// Reflection based container: constructor injection (the public constructor with the most
/// resolvable parameters), singletons cached per registration, decorators, collections.
/// Registration and resolution are thread-safe.
/// </summary>
public sealed class InjectionContainer : IInjectionContainer
{
    private sealed class Registration
    {
        /// <summary>
        /// Type built by Construct; for a registered instance it is only the instance's runtime
        /// type.
        /// </summary>
        public Type Implementation;
        public bool IsSingleton;
        public Action<object> Initializer;
        public object Instance;
        /// <summary>
        /// Volatile so Instance can read it without the lock and see the stored Instance once it is
        /// true.
        /// </summary>
        public volatile bool HasInstance;
    }

    private sealed class Decorator
    {
        public Type Type;
        public bool IsSingleton;
        // One singleton decorator per decorated registration (ResolveAll decorates each one).
        public readonly Dictionary<Registration, object> Instances = new();
    }

    /// <summary>
    /// Guards the three collections and the setting of _disposed; it is held only for lookups, so
    /// constructors that resolve other services run without it.
    /// </summary>
    private readonly object _gate = new();
    private readonly Dictionary<Type, List<Registration>> _registrations = new();
    private readonly Dictionary<Type, List<Decorator>> _decorators = new();
    /// <summary>
    /// IDisposable singletons and singleton decorators in build order, released in reverse by
    /// Dispose.
    /// </summary>
    private readonly List<IDisposable> _created = new();
    private volatile bool _disposed;

    #region Registration

    /// <summary>
    /// Appends rather than replaces, so the earlier registration stays visible to ResolveAll.
    /// </summary>
    public void Register<TService, TImpl>(LifeTime lifeTime = LifeTime.Singleton) where TImpl : class, TService
        => Add(typeof(TService), new Registration { Implementation = typeof(TImpl), IsSingleton = IsSingleton(lifeTime) });

    public void RegisterType<T>(LifeTime lifeTime = LifeTime.Singleton) where T : class
        => Register<T, T>(lifeTime);

    public void RegisterDecorator<TDecorator, TService>(LifeTime lifeTime) where TDecorator : class, TService
    {
        lock (_gate)
            GetList(_decorators, typeof(TService)).Add(new Decorator { Type = typeof(TDecorator), IsSingleton = IsSingleton(lifeTime) });
    }

    public void RegisterCollection<T>(Type[] implementations, LifeTime lifeTime)
    {
        foreach (var type in implementations)
        {
            // Checked per type while adding, so the types before a rejected one stay registered.
            if (!typeof(T).IsAssignableFrom(type) || !IsConstructible(type))
                throw new ArgumentException($"{type.FullName} is not a concrete implementation of {typeof(T).FullName}.", nameof(implementations));
            Add(typeof(T), new Registration { Implementation = type, IsSingleton = IsSingleton(lifeTime) });
        }
    }

    public void RegisterInstance<T>(T instance)
    {
        if (instance == null) throw new ArgumentNullException(nameof(instance));
        // With HasInstance set, Instance returns the object as given: it is never constructed,
        // initialized or tracked, yet the service's decorators still wrap it.
        Add(typeof(T), new Registration { Implementation = instance.GetType(), IsSingleton = true, Instance = instance, HasInstance = true });
    }

    public void RegisterWithInitializer<TService, TImpl>(LifeTime lifeTime, Action<TService> initializer) where TImpl : class, TService
        => Add(typeof(TService), new Registration
        {
            Implementation = typeof(TImpl),
            IsSingleton = IsSingleton(lifeTime),
            Initializer = initializer == null ? null : o => initializer((TService)o)
        });

    public IInjectionContainer GetRegistrableContainer() => this;

    #endregion

    #region Resolution

    public T Resolve<T>() => (T)ResolveService(typeof(T), new List<Type>());

    public T Resolve<T>(Type concreteType)
    {
        if (!typeof(T).IsAssignableFrom(concreteType))
            throw new InjectionException($"{concreteType.FullName} is not a {typeof(T).FullName}.");
        // Resolves under concreteType itself, so registrations and decorators of T are not
        // consulted.
        return (T)ResolveService(concreteType, new List<Type>());
    }

    public IEnumerable<T> ResolveAll<T>()
    {
        ThrowIfDisposed();
        Registration[] registrations;
        lock (_gate)
            registrations = _registrations.TryGetValue(typeof(T), out var list) ? list.ToArray() : Array.Empty<Registration>();
        // ToList builds every element now, so construction errors surface here and enumerating the
        // result twice builds nothing again. No registration gives an empty list, with no fallback
        // to construction.
        return registrations.Select(r => (T)Decorate(typeof(T), r, new List<Type>())).ToList();
    }

    private object ResolveService(Type service, List<Type> path)
    {
        ThrowIfDisposed();
        Registration registration;
        lock (_gate)
            registration = _registrations.TryGetValue(service, out var list) ? list[^1] : null;

        if (registration != null)
            return Decorate(service, registration, path);
        // Checked after registrations, so a registration of either container interface takes
        // precedence over the container itself.
        if (service == typeof(IInjectionContainer) || service == typeof(IInjectionContainerRegister))
            return this;
        if (IsConstructible(service))
            return Construct(service, null, null, path);
        throw new InjectionException($"No registration for {service.FullName}{Chain(path)}.");
    }

    /// <summary>
    /// Builds the registration wrapped by the decorators of the service, the last registered one
    /// outermost.
    /// </summary>
    private object Decorate(Type service, Registration registration, List<Type> path)
    {
        Decorator[] decorators;
        lock (_gate)
            decorators = _decorators.TryGetValue(service, out var list) ? list.ToArray() : Array.Empty<Decorator>();

        object Build(int level)
        {
            if (level < 0)
                return Instance(registration, path);

            var decorator = decorators[level];
            // A transient decorator is rebuilt on each resolve, around a freshly built inner
            // chain.
            if (!decorator.IsSingleton)
                return Construct(decorator.Type, service, () => Build(level - 1), path);

            // Locks the decorator alone so different decorators build in parallel; the cached
            // instance keeps the inner object it was first built around, even over a transient
            // registration.
            lock (decorator)
            {
                if (!decorator.Instances.TryGetValue(registration, out var instance))
                {
                    instance = Construct(decorator.Type, service, () => Build(level - 1), path);
                    decorator.Instances[registration] = instance;
                    Track(instance);
                }
                return instance;
            }
        }

        // Starting at the last index makes the last registered decorator outermost: decorators A
        // then B give B(A(instance)).
        return Build(decorators.Length - 1);
    }

    private object Instance(Registration registration, List<Type> path)
    {
        // Lock-free path for registered instances and singletons already built.
        if (registration.HasInstance)
            return registration.Instance;
        if (!registration.IsSingleton)
            return Create(registration, path);

        // Double-checked: two threads racing on a new singleton both take this lock, and only the
        // first builds it.
        lock (registration)
        {
            if (!registration.HasInstance)
            {
                registration.Instance = Create(registration, path);
                registration.HasInstance = true;
                Track(registration.Instance);
            }
            return registration.Instance;
        }
    }

    private object Create(Registration registration, List<Type> path)
    {
        var instance = Construct(registration.Implementation, null, null, path);
        registration.Initializer?.Invoke(instance);
        return instance;
    }

    /// <summary>
    /// Calls the public constructor with the most resolvable parameters. A parameter of type
    /// boundType (the service a decorator wraps) receives boundValue().
    /// </summary>
    private object Construct(Type type, Type boundType, Func<object> boundValue, List<Type> path)
    {
        // path holds the types being built on the current chain; A needing B needing A throws with
        // "A -> B -> A".
        if (path.Contains(type))
            throw new InjectionException($"Circular dependency: {string.Join(" -> ", path.Append(type).Select(t => t.FullName))}.");

        path.Add(type);
        // The finally pops the type even when building fails, so two parameters sharing a
        // dependency are not taken for a cycle.
        try
        {
            // Only constructors whose every parameter can be satisfied compete; the most
            // parameters wins, and a tie goes to whichever GetConstructors lists first.
            var constructor = type.GetConstructors()
                                  .Where(c => c.GetParameters().All(p => p.ParameterType == boundType || p.HasDefaultValue || CanResolve(p.ParameterType)))
                                  .OrderByDescending(c => c.GetParameters().Length)
                                  .FirstOrDefault()
                              ?? throw new InjectionException($"No public constructor of {type.FullName} has only resolvable parameters{Chain(path)}.");

            // A resolvable parameter is resolved even when it has a default; the default is used
            // only when the type cannot be resolved, such as an unregistered int or string.
            var arguments = constructor.GetParameters()
                                       .Select(p => p.ParameterType == boundType ? boundValue()
                                                  : CanResolve(p.ParameterType) ? ResolveService(p.ParameterType, path)
                                                  : p.DefaultValue)
                                       .ToArray();
            // DoNotWrapExceptions lets a constructor's exception reach the caller as itself rather
            // than inside TargetInvocationException.
            return constructor.Invoke(BindingFlags.DoNotWrapExceptions, null, arguments, null);
        }
        finally
        {
            path.RemoveAt(path.Count - 1);
        }
    }

    private bool CanResolve(Type type)
    {
        lock (_gate)
            if (_registrations.ContainsKey(type))
                return true;
        // Only the type itself is checked, not its own dependencies, so a deeper failure surfaces
        // later while resolving.
        return type == typeof(IInjectionContainer) || type == typeof(IInjectionContainerRegister) || IsConstructible(type);
    }

    /// <summary>
    /// Excludes interfaces and value types (not classes), abstract and open generic types, string,
    /// delegates, and classes with no public constructor.
    /// </summary>
    private static bool IsConstructible(Type type)
        => type.IsClass && !type.IsAbstract && !type.ContainsGenericParameters && type != typeof(string)
           && !typeof(Delegate).IsAssignableFrom(type) && type.GetConstructors().Length > 0;

    #endregion

    /// <summary>
    /// Disposes the IDisposable singletons the container built, last built first. Registered
    /// instances are left to their owner.
    /// </summary>
    public void Dispose()
    {
        IDisposable[] created;
        lock (_gate)
        {
            // A second call returns at once.
            if (_disposed) return;
            _disposed = true;
            created = _created.ToArray();
            _created.Clear();
        }

        var errors = new List<Exception>();
        // Dependencies are built and tracked before the singleton that needs them, so reverse
        // order releases each singleton before those it was built from.
        foreach (var disposable in created.Reverse())
        {
            // One failing Dispose does not stop the rest; all failures are thrown together
            // afterwards.
            try { disposable.Dispose(); }
            catch (Exception e) { errors.Add(e); }
        }
        if (errors.Count > 0)
            throw new AggregateException("Disposing the container's singletons failed.", errors);
    }

    private void Add(Type service, Registration registration)
    {
        lock (_gate)
            GetList(_registrations, service).Add(registration);
    }

    private void Track(object instance)
    {
        if (instance is IDisposable disposable && !ReferenceEquals(instance, this))
            lock (_gate)
                _created.Add(disposable);
    }

    private void ThrowIfDisposed()
    {
        // Reads the volatile flag without taking the lock.
        if (_disposed) throw new ObjectDisposedException(nameof(InjectionContainer));
    }

    private static List<T> GetList<T>(Dictionary<Type, List<T>> map, Type key)
    {
        if (!map.TryGetValue(key, out var list))
            map[key] = list = new List<T>();
        return list;
    }

    /// <summary>
    /// Singleton and SingleInstance cache one instance; Transient and PerDependency build on each
    /// resolve.
    /// </summary>
    private static bool IsSingleton(LifeTime lifeTime) => lifeTime is LifeTime.Singleton or LifeTime.SingleInstance;

    private static string Chain(List<Type> path)
        => path.Count == 0 ? "" : $" (while building {string.Join(" -> ", path.Select(t => t.FullName))})";
}
