/*
 * Binds a parameters manager into an injection container and loads a parameter file through it.
 * Register keeps the container and registers the manager with a single-instance lifetime.
 * LoadSpecific later resolves that manager and loads the file named by its parameter, so Register
 * must run before it.
 */
using CommonDataEnumTypes;
using ILibraries.BaseClass;
using ILibraries.Parameters;
using GalvoTro.Injection.Configuration;
using GalvoTro.Injection.Containers;
using Parameters.Interface;

namespace Parameters.Library;

public class ParametersLibrary : LibraryWithParameters<ParametersParameter>
{
    #region Private

    private IInjectionContainer _container;
    private IParametersManager _parametersManager;

    #endregion

    #region Public

    public override void Register(IInjectionContainer container)
    {
        _container = container;
        _container.Register<IParametersManager, ParametersManager>(LifeTime.SingleInstance);
    }

    protected override void LoadSpecific(ParametersParameter parametersParameter)
    {
        // Resolving uses the container stored by Register; called before Register, _container is
        // still null.
        _parametersManager = _container.Resolve<IParametersManager>();
        _parametersManager.Load(parametersParameter.FileName);
    }

    public override void Start(IInjectionContainer container)
    {
    }

    #endregion

    #region IDisposable

    public override void Dispose()
    {
    }

    #endregion

    #region Properties

    public override LibraryName Name => LibraryName.Parameters;

    #endregion
}
