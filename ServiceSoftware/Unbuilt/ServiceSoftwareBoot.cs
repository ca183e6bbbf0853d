/*
 * Sets up the dependency-injection container for the service application, on top of a WPF
 * bootstrapper that builds MainWindow with MainWindowViewModel. Register fills the container in
 * groups: first a pre-built trace communication instance, then the shared view services, then the
 * communication service and client proxy with their initializers. After those come one client
 * class per communication interface, the navigator views and their view models. Every service,
 * client and view model is registered as a singleton, while the navigator views are transient. The
 * single _config object is what the client proxy receives when the container initializes it.
 */
using GalvoTro.Communication.Grpc.Client;
using GalvoTro.Communication.Grpc.Shared;
using GalvoTro.Injection.Configuration;
using GalvoTro.Injection.Containers;
using GalvoTro.Tracer;
using GalvoTro.WPF.Core.BootStrappers;
using ServiceSoftware.Communication;
using ServiceSoftware.Communication.Clients;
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

namespace ServiceSoftware
{
    internal class ServiceSoftwareBoot : PresentationBootstrapper<MainWindow, MainWindowViewModel>
    {
        /// <summary>
        /// Connection settings handed to ClientProxy.Initialize; one shared instance captured by
        /// the initializer lambda in Register.
        /// </summary>
        private readonly ICommunicationConfig _config =
            new CommunicationConfig(30052, 30053, "CommunicationInterfaces", "CommonDataEnumTypes", false);

        /// <summary>
        /// Registers everything the main window and its views need; MainWindowViewModel's
        /// constructor takes the navigator, communication service, menu adapter holder and
        /// information bar registered here.
        /// </summary>
        protected override void Register(IInjectionContainerRegister container)
        {
            // Built here rather than by the container, so resolving
            // IInternalTraceSourceCommunication yields this exact object.
            var internalTraceSourceClient = new InternalTraceSourceCommunication();
            container.RegisterInstance<IInternalTraceSourceCommunication>(internalTraceSourceClient);

            //register view services and static datas
            container.Register<IMenuAdapterHolder, MenuAdapterHolder>(LifeTime.Singleton);
            container.Register<ICommunicationModel, CommunicationModel>(LifeTime.Singleton);
            container.Register<ILeftDrawerNavigator, LeftDrawerNavigator>(LifeTime.Singleton);
            container.Register<IInformationBar, InformationBar>(LifeTime.Singleton);

            container.Register<IOpticalPropertySetWrapper, OpticalPropertySetWrapper>(LifeTime.Singleton);
            container.Register<IRobotPropertyWrapper, RobotPropertyWrapper>(LifeTime.Singleton);

            container.Register<IViewCollector, ViewCollector>(LifeTime.Singleton);

            // The lambdas are handed to the container as initializers for the created instance:
            // the communication service is told to Connect, and the proxy is initialized with
            // _config.
            container.RegisterWithInitializer<ICommunicationService, CommunicationService>(LifeTime.Singleton, o => o.Connect());
            container.RegisterWithInitializer<IClientProxy, ClientProxy>(LifeTime.Singleton, p => p.Initialize(_config));

            //register clients
            container.Register<CommunicationInterfaces.ILogHandlerCommunication, ClientLogHandler>(LifeTime.Singleton);
            container.Register<CommunicationInterfaces.IRobotCommunication, ClientRobot>(LifeTime.Singleton);
            container.Register<CommunicationInterfaces.IPressureCommunication, ClientPressure>(LifeTime.Singleton);
            container.Register<CommunicationInterfaces.IThermoCommunication, ClientThermo>(LifeTime.Singleton);
            container.Register<CommunicationInterfaces.IGlobalInstrumentCommunication, ClientGlobalInstrument>(LifeTime.Singleton);
            container.Register<CommunicationInterfaces.IOpticalCommunication, ClientOptical>(LifeTime.Singleton);
            container.Register<CommunicationInterfaces.ILoadingModuleCommunication, ClientLoadingModule>(LifeTime.Singleton);
            container.Register<CommunicationInterfaces.IIMFCommunication, ClientIMF>(LifeTime.Singleton);
            container.Register<CommunicationInterfaces.ILedsBlockCommunication, ClientLedsBlock>(LifeTime.Singleton);
            container.Register<CommunicationInterfaces.IAxisDriverCommunication, ClientAxisDriver>(LifeTime.Singleton);
            container.Register<CommunicationInterfaces.IBoardDriverCommunication, ClientBoardDriver>(LifeTime.Singleton);
            container.Register<CommunicationInterfaces.IFeaturesCommunication, ClientFeatures>(LifeTime.Singleton);
            container.Register<CommunicationInterfaces.IPowerMeterCommunication, ClientPowerMeter>(LifeTime.Singleton);

            //register the navigator views
            container.RegisterType<FirmwareView>(LifeTime.Transient);
            container.RegisterType<PressureView>(LifeTime.Transient);
            container.RegisterType<RobotView>(LifeTime.Transient);
            container.RegisterType<LoadingView>(LifeTime.Transient);
            container.RegisterType<ThermoView>(LifeTime.Transient);
            container.RegisterType<OpticalView>(LifeTime.Transient);
            container.RegisterType<ToolsView>(LifeTime.Transient);
            container.RegisterType<FeaturesView>(LifeTime.Transient);
            container.RegisterType<IMFPanelView>(LifeTime.Transient);

            //register other views
            container.RegisterType<ServiceSoftwareMainView>(LifeTime.Singleton);

            //register the navigator view models
            container.RegisterType<FirmwareViewModel>(LifeTime.Singleton);
            container.RegisterType<PressureViewModel>(LifeTime.Singleton);
            container.RegisterType<RobotViewModel>(LifeTime.Singleton);
            container.RegisterType<LoadingViewModel>(LifeTime.Singleton);
            container.RegisterType<ThermoViewModel>(LifeTime.Singleton);
            container.RegisterType<OpticalViewModel>(LifeTime.Singleton);
            container.RegisterType<ToolsViewModel>(LifeTime.Singleton);
            container.RegisterType<FeaturesViewModel>(LifeTime.Singleton);
            container.RegisterType<IMFPanelViewModel>(LifeTime.Singleton);
        }
    }
}
