/*
 * Registers ServerFeatures as the singleton IFeaturesCommunication implementation in the injection
 * container, then resolves it during initialization and keeps the instance in a field.
 */
using CommunicationInterfaces;
using GalvoTro.Injection.BootStrappers;
using GalvoTro.Injection.Configuration;
using GalvoTro.Injection.Containers;
using System.Diagnostics;

namespace FeaturesCommunication;

public class FeaturesCommunicationBoot : BootStrapperCore
{
    private IFeaturesCommunication? _featuresServerCommunication;

    public override void Register(IInjectionContainerRegister container)
    {
        container.Register<IFeaturesCommunication, ServerFeatures>(LifeTime.Singleton);
    }
    public override void Initialize(IInjectionContainer container)
    {
        try
        {
            _featuresServerCommunication = container.Resolve<IFeaturesCommunication>();
        }
        catch (Exception exc)
        {
            // A failed resolve is only traced as its message, and startup continues with the field
            // left null.
            Trace.TraceError(exc.Message);
        }
    }
}
