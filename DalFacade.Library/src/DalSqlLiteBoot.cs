using DalFacade.Library.Interfaces;
using GalvoTro.Injection.BootStrappers;
using GalvoTro.Injection.Configuration;
using GalvoTro.Injection.Containers;

namespace DalFacade.Library
{
    /// <summary>
    /// Class DalSqlLiteBoot.
    /// Implements the <see cref="BootStrapperCore" />
    /// </summary>
    /// <seealso cref="BootStrapperCore" />
    public class DalSqlLiteBoot : BootStrapperCore
    {
        #region Public Methods

        /// <summary>
        /// Registers the specified container.
        /// </summary>
        /// <param name="container">The container.</param>
        public override void Register(IInjectionContainerRegister container)
        {
            // The loader is shared (loaded once, its LogSource subscribed); each facade resolved
            // opens its own log connection and timer.
            container.Register<IDalSqlLiteLoader, DalSqlLiteLoader>(LifeTime.Singleton);
            container.Register<IDalSqlLiteFacade, DalSqlLiteFacade>(LifeTime.Transient);
        }

        #endregion Public Methods
    }
}
