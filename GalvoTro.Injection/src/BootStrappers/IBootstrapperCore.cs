using GalvoTro.Injection.Containers;

namespace GalvoTro.Injection.BootStrappers;

/// <summary>
/// A part of the program that registers its types, then initializes once everything is registered.
/// </summary>
public interface IBootstrapperCore
{
    void Register(IInjectionContainerRegister container);

    void Initialize(IInjectionContainer container);
}
