/*
 * Groups two bootstrappers under the Business library name and passes the injection container to
 * each of them. Register calls each bootstrapper's Register, and Load calls each one's Initialize,
 * both in list order. Parameterised loading always throws, and Start and Dispose do no work.
 */
using Business.Base;
using Business.Communication;
using CommonDataEnumTypes;
using ILibraries;
using GalvoTro.Injection.BootStrappers;
using GalvoTro.Injection.Containers;

namespace Business.Library;

public class BusinessLibrary : ILibrary
{
    /// <summary>
    /// The list order sets the call order, so BusinessBaseBoot runs before
    /// BusinessCommunicationBoot in both Register and Load.
    /// </summary>
    private readonly List<IBootstrapperCore> _bootBusiness = new()
    {
        new BusinessBaseBoot(),
        new BusinessCommunicationBoot()
    };

    public void Register(IInjectionContainer container)
    {
        foreach (IBootstrapperCore b in _bootBusiness)
        {
            b.Register(container);
        }
    }

    public void Load(IInjectionContainer container)
    {
        foreach (IBootstrapperCore b in _bootBusiness)
        {
            b.Initialize(container);
        }
    }

    public void Load<T>(IInjectionContainer container, T parameter) where T : class, ILibraryWithParameters =>
        throw new InvalidOperationException("Loading with parameter in the Business Library is not allowed");

    public void Start(IInjectionContainer container)
    {
    }

    public void Dispose()
    {
    }

    public LibraryName Name => LibraryName.Business;
}
