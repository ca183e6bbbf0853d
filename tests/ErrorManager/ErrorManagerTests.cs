/*
 * Builds the error manager through ErrorManagerLibrary's Register and then Load, with the features
 * manager and the supervision core replaced by proxies that append every call to one list owned by
 * the test. Each test passes a ManagedException through Handle with a context, then checks which
 * calls ran, in what order, and whether Handle threw HandledErrorException, let another exception
 * through, or returned.
 */
using System.Reflection;
using CommonDataEnumTypes;
using CommonException;
using CommonException.Data;
using ErrorManager.Core.Data;
using ErrorManager.Core.Handler;
using ErrorManager.Library;
using FeaturesManagement;
using GalvoTro.Injection.Containers.Implementation;
using Supervision.Management.Managers;
using Xunit;

namespace Tests.ErrorManagerStrategies;

/// <summary>Interface fake that records every call, in order, into one shared list.</summary>
public class Recorder : DispatchProxy
{
    /// <summary>
    /// Assigned by Fake after creation; both proxies share one list, so calls on different
    /// interfaces stay in their real order.
    /// </summary>
    public List<(string Name, object[] Args)> Calls;
    protected override object Invoke(MethodInfo method, object[] args)
    {
        Calls.Add((method.Name, args));
        var t = method.ReturnType;
        // Value-type returns get their default, such as false or 0; void and reference types get
        // null.
        return t.IsValueType && t != typeof(void) ? Activator.CreateInstance(t) : null;
    }
}

public class ErrorManagerTests
{
    private readonly List<(string Name, object[] Args)> _calls = new();
    private readonly IErrorManager _manager;

    public ErrorManagerTests()
    {
        var c = new InjectionContainer();
        // Both fakes are registered as instances for the library to resolve.
        c.RegisterInstance(Fake<IFeaturesManager>());
        c.RegisterInstance(Fake<ISupervisionCore>());
        var library = new ErrorManagerLibrary();
        library.Register(c);
        library.Load(c);
        _manager = c.Resolve<IErrorManager>();
    }

    private T Fake<T>() where T : class
    {
        // DispatchProxy.Create returns the proxy typed as T; the cast through object reaches the
        // Recorder so the shared list can be attached.
        var f = DispatchProxy.Create<T, Recorder>();
        ((Recorder)(object)f).Calls = _calls;
        return f;
    }

    [Fact]
    public void FGI001StopsAllThenSetsInstrumentInFaultAndStops()
    {
        var error = new ManagedException(ErrorCodes.UnknownErrorGlobalInstrument);
        Assert.Throws<HandledErrorException>(() => _manager.Handle(() => throw error, new ErrorContext(ContextReference.MoveChip)));
        // The order of names shows that StopAll is recorded before the instrument is set in fault.
        Assert.Equal(new[] { "StopAll", "SetFeatureInFault" }, _calls.Select(x => x.Name));
        // Args[1] is the feature passed to SetFeatureInFault.
        Assert.Equal(Features.Instrument, _calls[1].Args[1]);
    }

    [Fact]
    public void FIN014WithContinuationSetsLoadingOutputInFaultAndContinues()
    {
        var error = new ManagedException(ErrorCodes.FIN_LOADING_MODULE_OUTPUT_KO);
        _manager.Handle(() => throw error, new ErrorContext(ContextReference.CancelNCTContext));
        // With this context Handle returns normally, and exactly one call is recorded.
        var call = Assert.Single(_calls);
        Assert.Equal(("SetFeatureInFault", Features.LoadingModuleOutput), (call.Name, call.Args[1]));
    }

    [Fact]
    public void MessageWithBracesIsHandledLikeAnyOther()
    {
        // A message containing braces still leads to the same single call.
        var error = new ManagedException(ErrorCodes.FIN_LOADING_MODULE_OUTPUT_KO, "Output {flap} KO");
        _manager.Handle(() => throw error, new ErrorContext(ContextReference.CancelNCTContext));
        Assert.Equal("SetFeatureInFault", Assert.Single(_calls).Name);
    }

    [Fact]
    public void UnregisteredCodeRunsNoBehaviour()
    {
        var error = new ManagedException(ErrorCodes.FIN_LOADING_MODULE_OUTPUT_KO);
        // This code is not registered for MoveChip, so Handle throws KeyNotFoundException before
        // any fake is called.
        Assert.Throws<KeyNotFoundException>(() => _manager.Handle(() => throw error, new ErrorContext(ContextReference.MoveChip)));
        Assert.Empty(_calls);
    }
}
