namespace GalvoTro.Injection.Configuration;

/// <summary>
/// Lifetime of a registration. SingleInstance is the same as Singleton (one instance per container),
/// PerDependency the same as Transient (a new instance on every resolve).
/// </summary>
public enum LifeTime
{
    Singleton,
    Transient,
    SingleInstance,
    PerDependency
}
