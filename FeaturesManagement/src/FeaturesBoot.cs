/*
 * Registers FeaturesManager as the implementation of IFeaturesManager in the injection container
 * during bootstrapping.
 */
using GalvoTro.Injection.BootStrappers;
using GalvoTro.Injection.Containers;

namespace FeaturesManagement
{
    public class FeaturesBoot : BootStrapperCore
    {
        public override void Register(IInjectionContainerRegister container)
        {
            container.Register<IFeaturesManager, FeaturesManager>();
        }
    }
}
