/*
 * Sets up the dependency injection container for a WPF bootstrapper that starts MainWindow with
 * MainWindowViewModel. Register binds one trace source instance, the shared services and
 * navigation helpers, and the gRPC client proxy. It also binds one communication client per
 * instrument subsystem interface, then the views and view models. Services, clients and view
 * models are singletons, and most views are per-dependency, so new view instances share the same
 * long-lived state. Initialize adds nothing beyond the base bootstrapper.
 */
using ServiceSoftware.Communication;
using ServiceSoftware.Configuration;
using ServiceSoftware.Helpers;
using ServiceSoftware.Interfaces;
using ServiceSoftware.Navigation;
using ServiceSoftware.Views;
using ServiceSoftware.Views.CommonComponents;
using ServiceSoftware.Views.Feature;
using ServiceSoftware.Views.Firmware;
using ServiceSoftware.Views.IMFPanel;
using ServiceSoftware.Views.Loading;
using ServiceSoftware.Views.Optical;
using ServiceSoftware.Views.Pressure;
using ServiceSoftware.Views.Robot;
using ServiceSoftware.Views.Thermocycler;
using ServiceSoftware.Views.Tools;
using GalvoTro.Communication.Grpc.Client;
using GalvoTro.Communication.Grpc.Shared;
using GalvoTro.Injection.Configuration;
using GalvoTro.Injection.Containers;
using GalvoTro.Tracer;
using GalvoTro.WPF.Core.BootStrappers;

namespace ServiceSoftware
{
    // Boot Strapper, executes a view
    internal class ServiceSoftwareBoot :
        PresentationBootstrapper<MainWindow, MainWindowViewModel>
    {
        #region Configuration

        /// <summary>
        /// Settings for the gRPC client proxy, built once with the bootstrapper and handed to
        /// ClientProxy.Initialize when the proxy is created. The two numbers and the two names are
        /// passed as given.
        /// </summary>
        private readonly ICommunicationConfig _config = new
            CommunicationConfig(30052, 30053, "CommunicationInterfaces",
                "CommonDataEnumTypes", false);

        #endregion

        protected override void Register(IInjectionContainerRegister container)
        {
            // This is created here and registered as a ready instance, so every consumer of
            // IInternalTraceSourceCommunication receives this same object rather than one built by
            // the container.
            InternalTraceSourceCommunication traceSourceCommunication = new InternalTraceSourceCommunication();
            container.RegisterInstance<IInternalTraceSourceCommunication>(traceSourceCommunication);

            container.Register<IMenuAdapterHolder, MenuAdapterHolder>(LifeTime.Singleton);
            container.Register<ICommunicationModel, CommunicationModel>(LifeTime.Singleton);
            container.Register<ILeftDrawerNavigator, LeftDrawerNavigator>(LifeTime.Singleton);
            container.Register<IInformationBar, InformationBar>(LifeTime.Singleton);
            container.Register<IOpticalPropertySetWrapper, OpticalPropertySetWrapper>(LifeTime.Singleton);
            container.Register<IRobotPropertyWrapper, RobotPropertyWrapper>(LifeTime.Singleton);
            container.Register<IViewCollector, ViewCollector>(LifeTime.Singleton);
            // The initializer calls Connect on the service the container creates, so the singleton
            // reaches its consumers with Connect already invoked.
            container.RegisterWithInitializer<ICommunicationService, CommunicationService>(LifeTime.Singleton,
                obj => { obj.Connect(); });
            // The proxy is initialized with the shared _config, so the created singleton already
            // carries the communication settings.
            container.RegisterWithInitializer<IClientProxy, ClientProxy>(LifeTime.Singleton,
                p => p.Initialize(_config));

            //Register Clients (cient are register as singleton)
            container.Register<CommunicationInterfaces.ILogHandlerCommunication, Communication.Clients.ClientLogHandler>(LifeTime.Singleton);
            // Each subsystem client is a singleton, so every view model that asks for the same
            // communication interface shares one client object.
            container.Register<CommunicationInterfaces.IRobotCommunication, Communication.Clients.ClientRobot>(LifeTime.Singleton);
            container.Register<CommunicationInterfaces.IPressureCommunication, Communication.Clients.ClientPressure>(LifeTime.Singleton);
            container.Register<CommunicationInterfaces.IThermoCommunication, Communication.Clients.ClientThermo>(LifeTime.Singleton);
            container.Register<CommunicationInterfaces.IGlobalInstrumentCommunication, Communication.Clients.ClientGlobalInstrument>(LifeTime.Singleton);
            container.Register<CommunicationInterfaces.IOpticalCommunication, Communication.Clients.ClientOptical>(LifeTime.Singleton);
            container.Register<CommunicationInterfaces.ILoadingModuleCommunication, Communication.Clients.ClientLoadingModule>(LifeTime.Singleton);
            container.Register<CommunicationInterfaces.IIMFCommunication, Communication.Clients.ClientIMF>(LifeTime.Singleton);
            container.Register<CommunicationInterfaces.ILedsBlockCommunication, Communication.Clients.ClientLedsBlock>(LifeTime.Singleton);
            container.Register<CommunicationInterfaces.IAxisDriverCommunication, Communication.Clients.ClientAxisDriver>(LifeTime.Singleton);
            container.Register<CommunicationInterfaces.IBoardDriverCommunication, Communication.Clients.ClientBoardDriver>(LifeTime.Singleton);
            container.Register<CommunicationInterfaces.IFeaturesCommunication, Communication.Clients.ClientFeatures>(LifeTime.Singleton);
            container.Register<CommunicationInterfaces.IPowerMeterCommunication, Communication.Clients.ClientPowerMeter>(LifeTime.Singleton);
            container.Register<CommunicationInterfaces.IManufacturingCommunication, Communication.Clients.ClientManufacturing>(LifeTime.Singleton);

            //Register view
            container.RegisterType<FirmwareView>(LifeTime.PerDependency);
            // Per-dependency lifetime gives a new view object on every resolve.
            container.RegisterType<PressureView>(LifeTime.PerDependency);
            container.RegisterType<RobotView>(LifeTime.PerDependency);
            container.RegisterType<LoadingView>(LifeTime.PerDependency);
            container.RegisterType<ThermoView>(LifeTime.PerDependency);
            container.RegisterType<OpticalView>(LifeTime.PerDependency);
            container.RegisterType<ToolsView>(LifeTime.PerDependency);
            container.RegisterType<FeaturesView>(LifeTime.PerDependency);
            container.RegisterType<IMFPanelView>(LifeTime.PerDependency);
            // Unlike the other views, the main view is a singleton, so it is built once and
            // reused.
            container.RegisterType<ServiceSoftwareMainView>(LifeTime.Singleton);

            //Register view models
            container.RegisterType<FirmwareViewModel>(LifeTime.Singleton);
            // View models are singletons, so each new per-dependency view that takes one receives
            // the same instance, and its state outlives any single view.
            container.RegisterType<PressureViewModel>(LifeTime.Singleton);
            container.RegisterType<RobotViewModel>(LifeTime.Singleton);
            container.RegisterType<LoadingViewModel>(LifeTime.Singleton);
            container.RegisterType<ThermoViewModel>(LifeTime.Singleton);
            container.RegisterType<OpticalViewModel>(LifeTime.Singleton);
            container.RegisterType<ToolsViewModel>(LifeTime.Singleton);
            container.RegisterType<FeaturesViewModel>(LifeTime.Singleton);
            container.RegisterType<IMFPanelViewModel>(LifeTime.Singleton);
        }

        protected override void Initialize(IInjectionContainer container)
        {
            base.Initialize(container);
        }
    }
}
