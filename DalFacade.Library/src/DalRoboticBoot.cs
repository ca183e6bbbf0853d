using DalFacade.Library.Interfaces;
using GalvoTro.Injection.BootStrappers;
using GalvoTro.Injection.Configuration;
using GalvoTro.Injection.Containers;

namespace DalFacade.Library
{
    /// <summary>
    /// Binds the robotic state loader and facade; the loader is shared (loaded once by the
    /// library), the facade is transient, so each resolve gets a new instance.
    /// </summary>
    public class DalRoboticBoot : BootStrapperCore
    {
        public override void Register(IInjectionContainerRegister container)
        {
            container.Register<IDalRoboticLoader, DalRoboticLoader>(LifeTime.Singleton);
            container.Register<IDalRoboticFacade, DalRoboticFacade>(LifeTime.Transient);
        }
    }
}
