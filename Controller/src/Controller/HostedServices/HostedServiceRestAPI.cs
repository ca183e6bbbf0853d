using Business.Base.Interfaces;
using CommonData.Interfaces;
using Controller.Common;
using FeaturesManagement;
using Controller.Modules;
using Supervision.Management.Managers;
using System.Diagnostics;
using Controller.SharedObjects;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Robotic;
using Robotic.Loading;


namespace Controller.HostedServices;

/// <summary>
/// Hosted service for background RestAPI
/// When starting server, a new thread is created to allow a background task running simultaneously
/// </summary>
public class HostedServiceRestAPI : BackgroundService
{
    private MainBootStarter _mainBootStarter;
    private readonly IPollingLoadingArea _poolingLoadingArea;
    private readonly IPollingFeatures _poolingFeatures;

    /// <summary>
    ///  Create new HostedServiceRestAPI instance
    /// </summary>
    /// <param name="loggerFactory">Logger factory to register all logging into both file and console</param>
    /// <param name="poolingLoadingArea">Polling of the loading area</param>
    /// <param name="poolingFeatures">Polling of the features</param>
    public HostedServiceRestAPI(ILoggerFactory loggerFactory, IPollingLoadingArea poolingLoadingArea, IPollingFeatures poolingFeatures)
    {
        Logger = loggerFactory.CreateLogger<HostedServiceRestAPI>();
        _poolingLoadingArea = poolingLoadingArea;
        _poolingFeatures = poolingFeatures;
    }

    /// <summary>
    /// Logger instance
    /// </summary>
    public ILogger Logger { get; }

    /// <summary>
    /// This method is called when the IHostedService starts. The implementation should return a task that represents
    /// the lifetime of the long running operation(s) being performed.
    /// </summary>
    /// <param name="stoppingToken">Triggered when <see cref="M:Microsoft.Extensions.Hosting.IHostedService.StopAsync(System.Threading.CancellationToken)" /> is called.</param>
    /// <returns>A <see cref="T:System.Threading.Tasks.Task" /> that represents the long running operations.</returns>
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        Trace.TraceInformation("HostedServiceRestAPI is starting.");

        stoppingToken.Register(() =>
        {
            Trace.TraceInformation("HostedServiceRestAPI is stopping.");
        });

        using (_mainBootStarter = new MainBootStarter())
        {
            _mainBootStarter.Start();

            MainServiceLibraries.BusinessServices = _mainBootStarter?.Container?.Resolve<IBusinessServices>();
            MainServiceLibraries.MetaDataInstrument = _mainBootStarter?.Container?.Resolve<IMetaDataInstrument>();
            MainServiceLibraries.Loading = _mainBootStarter?.Container?.Resolve<ILoading>();
            MainServiceLibraries.FeaturesManager = _mainBootStarter?.Container?.Resolve<IFeaturesManager>();
            MainServiceLibraries.LocationManager = _mainBootStarter?.Container?.Resolve<ILocationManager>();
            MainServiceLibraries.GlobalInstrument = _mainBootStarter?.Container?.Resolve<IGlobalInstrument>();

            _poolingLoadingArea.Connect();
            _poolingFeatures.Connect();

            while (!stoppingToken.IsCancellationRequested)
            {
                await Task.Delay(TimeSpan.FromSeconds(5), stoppingToken);
            }
        }
        Trace.TraceInformation("HostedServiceRestAPI has stopped.");
    }
}
