/*
 * Registers the error manager and strategies launcher as container singletons; global:: keeps
 * ErrorManager from resolving to this namespace's segment.
 */
using ErrorManager.Core.Handler;
using GalvoTro.Injection.BootStrappers;
using GalvoTro.Injection.Configuration;
using GalvoTro.Injection.Containers;

namespace ErrorManager.Core.ErrorManager.Core;

public class ErrorManagerCoreBoot : BootStrapperCore
{
	public override void Register(IInjectionContainerRegister container)
	{
		container.Register<IErrorManager, global::ErrorManager.Core.Handler.ErrorManager>(LifeTime.Singleton);
		container.Register<IStrategiesLauncher, StrategiesLauncher>(LifeTime.Singleton);
	}
}
