using DalFacade.Library.Interfaces;
using GalvoTro.Injection.BootStrappers;
using GalvoTro.Injection.Configuration;
using GalvoTro.Injection.Containers;

namespace DalFacade.Library
{
    /// <summary>
    /// Class DalSupervisionBoot.
    /// Implements the <see cref="BootStrapperCore" />
    /// </summary>
    /// <seealso cref="BootStrapperCore" />
    public class DalSupervisionBoot : BootStrapperCore
    {
        #region Public Methods

        /// <summary>
        /// Registers the specified container.
        /// </summary>
        /// <param name="container">The container.</param>
        public override void Register(IInjectionContainerRegister container)
        {
            // The loader is shared (loaded once by the library); each facade resolve is fresh.
            container.Register<IDalSupervisionLoader, DalSupervisionLoader>(LifeTime.Singleton);
            container.Register<IDalSupervisionFacade, DalSupervisionFacade>(LifeTime.Transient);
        }

        #endregion Public Methods
    }
}
