using GalvoTro.Injection.Containers;

namespace GalvoTro.Injection.BootStrappers;

/// <summary>
/// Base of the bootstrappers: Register is required, Initialize does nothing unless overridden.
/// </summary>
public abstract class BootStrapperCore : IBootstrapperCore
{
    public abstract void Register(IInjectionContainerRegister container);

    public virtual void Initialize(IInjectionContainer container)
    {
    }
}
