/*
 * Builds the error strategy factory over the container's registrable container, fills its
 * mappings, then registers that same instance as IErrorStrategyFactory.
 */
using ErrorManager.Core.Registering.Factory;
using ErrorManager.Strategies.Mapping;
using GalvoTro.Injection.BootStrappers;
using GalvoTro.Injection.Containers;

namespace ErrorManager.Strategies
{
    public class ErrorManagerStrategiesBoot : BootStrapperCore
    {
        #region Overrides of BootStrapperCore

        public override void Register(IInjectionContainerRegister container)
        {
            var factory = new ErrorStrategyFactory(container.GetRegistrableContainer());

            // The mappings are filled before the instance is registered below.
            RegisterStrategiesBoot.Register(factory);

            container.RegisterInstance<IErrorStrategyFactory>(factory);
        }

        #endregion
    }
}
