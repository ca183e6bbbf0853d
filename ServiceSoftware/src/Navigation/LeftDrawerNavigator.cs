/*
 * Keeps a side panel of six module tiles (pressure, robot, loading, two thermocyclers, optical) in
 * step with the communication service and lets the user start each module's initialization from
 * its tile. Service events write the reported status into the matching adapter, and every change
 * ends in that module's Update method, which recomputes whether the tile is enabled. A tile is
 * enabled only while the shared running flag is true, no initialization of that module is in
 * progress, and its status is not InFault. The constructor subscribes to the service events, and
 * Dispose detaches them.
 */
using System;
using System.ComponentModel;
using System.ServiceProcess;
using System.Threading.Tasks;
using CommunicationPocos;
using GalvoTro.WPF.Core.Commands;
using GalvoTro.WPF.Core.CustomCollections;
using GalvoTro.WPF.Core.Navigation;
using ServiceSoftware.Adapters;
using ServiceSoftware.Interfaces;
using ServiceSoftware.Resources.Helpers;
using ServiceSoftware.Views.CommonComponents;

namespace ServiceSoftware.Navigation;

internal class LeftDrawerNavigator : WindowNavigator, ILeftDrawerNavigator
{
    /// <summary>
    /// View key used when registering the main view in the constructor.
    /// </summary>
    private const string LANDSCAPE_MODE = "PhoneRotateLandscape";

    /// <summary>
    /// Shared by all six enable checks and written by both the service-status and connection
    /// handlers, so whichever event arrived last decides.
    /// </summary>
    private bool _running;
    /// <summary>
    /// Each module has its own in-progress flag. The flag is true from the moment its initialize
    /// command runs until its background call completes, and it keeps only that module's tile
    /// disabled.
    /// </summary>
    private  bool _initializePressureInProgress;
    private bool _initializeRobotInProgress;
    private bool _initializeThermocycler1InProgress;
    private bool _initializeThermocycler2InProgress;
    private bool _initializeOpticalInProgress;
    private  bool _initializeLoadingInProgress;

    private readonly ICommunicationService _communicationService;
    /// <summary>
    /// Backing list for ModulesStatesPanel; the insertion order in the constructor is the display
    /// order.
    /// </summary>
    private readonly ObservableCollectionRanged<IModuleStateAdapter> _modulesStatesPanel;
    
    /// <summary>
    /// Created once in the constructor and never replaced; every handler and Update method writes
    /// into these adapters.
    /// </summary>
    private  IModuleStateAdapter _pressure;
    private  IModuleStateAdapter _robot;
    private  IModuleStateAdapter _thermocycler1;
    private  IModuleStateAdapter _thermocycler2;
    private  IModuleStateAdapter _optical;
    private  IModuleStateAdapter _loadingModule;

    public LeftDrawerNavigator(ICommunicationService communicationService)
    {
        _communicationService = communicationService;

        _communicationService.MainServiceStatusChanged += CommunicationService_MainServiceStatusChanged;
        _communicationService.ConnectionChanged += CommunicationService_ConnectionChanged;
        _communicationService.PressureChanged += CommunicationService_PressureChanged;
        _communicationService.RobotChanged += CommunicationService_RobotChanged;
        _communicationService.ThermocyclerChanged += CommunicationService_ThermocyclerChanged;
        _communicationService.OpticalChanged += CommunicationService_OpticalChanged;
        _communicationService.LoadingModuleChanged += CommunicationService_LoadingModuleChanged;

        // create headers view
        ModulesStatesPanel = ObservableCollectionSource.GetDefaultView(out _modulesStatesPanel, true);
        
        // create panel views
        PanelViews = ObservableCollectionSource.GetDefaultView(out ObservableCollectionRanged<INavigationCommand> _, true);

        // The main view is registered here so the navigation request at the end of the constructor
        // can find it.
        AddNavigationView<ServiceSoftwareMainView>(LANDSCAPE_MODE);
        
        // Each adapter gets a label and a command bound to its own initialize method.
        _pressure = new ModuleStateAdapter("Pressure", new DelegateCommandLight(ExecuteInitializePressureCommand));
        _robot = new ModuleStateAdapter("Robot", new DelegateCommandLight(ExecuteInitializeRobotCommand));
        _loadingModule = new ModuleStateAdapter("Loading", new DelegateCommandLight(ExecuteInitializeLoadingModuleCommand));
        _thermocycler1 = new ModuleStateAdapter("TC 1", new DelegateCommandLight(ExecuteInitializeThermocycler1Command));
        _thermocycler2 = new ModuleStateAdapter("TC 2", new DelegateCommandLight(ExecuteInitializeThermocycler2Command));
        _optical = new ModuleStateAdapter("Optical", new DelegateCommandLight(ExecuteInitializeOpticalCommand));
        
        // Explicit indexes fix the order as Pressure, Robot, Loading, TC 1, TC 2, Optical.
        _modulesStatesPanel.Insert(0, _pressure);
        _modulesStatesPanel.Insert(1, _robot);
        _modulesStatesPanel.Insert(2, _loadingModule);
        _modulesStatesPanel.Insert(3, _thermocycler1);
        _modulesStatesPanel.Insert(4, _thermocycler2);
        _modulesStatesPanel.Insert(5, _optical);
        
        RequestMainPanelNavigation<ServiceSoftwareMainView>();
    }

    /// <summary>
    /// Detaches every handler attached in the constructor so the service no longer keeps this
    /// instance alive through its events.
    /// </summary>
    public void Dispose()
    {
        _communicationService.LoadingModuleChanged -= CommunicationService_LoadingModuleChanged;
        _communicationService.ThermocyclerChanged -= CommunicationService_ThermocyclerChanged;
        _communicationService.PressureChanged -= CommunicationService_PressureChanged;
        _communicationService.RobotChanged -= CommunicationService_RobotChanged;
        _communicationService.OpticalChanged -= CommunicationService_OpticalChanged;
        _communicationService.MainServiceStatusChanged -= CommunicationService_MainServiceStatusChanged;
        _communicationService.ConnectionChanged -= CommunicationService_ConnectionChanged;
    }

    /// <summary>
    /// PanelViews wraps a list this class keeps no reference to, while ModulesStatesPanel shows the
    /// six adapters.
    /// </summary>
    public ICollectionView PanelViews { get; }
    public ICollectionView ModulesStatesPanel { get; }

    #region Private methods

    private void CommunicationService_MainServiceStatusChanged(ServiceControllerStatus serviceControllerStatus)
    {
        // Any status other than Running, such as StartPending or Stopped, clears the flag, and
        // every tile is disabled on the recompute.
        _running = serviceControllerStatus == ServiceControllerStatus.Running;
        UpdatePressureCommand();
        UpdateRobotCommand();
        UpdateThermocycler1Command();
        UpdateThermocycler2Command();
        UpdateOpticalCommand();
        UpdateLoadingModuleCommand();
    }

    private void CommunicationService_ConnectionChanged(bool connected)
    {
        // A connection change overwrites the running flag set by the service-status handler.
        _running = connected;
        try
        {
            // Reuses the event handlers so status and enabled state are refreshed in one place. On
            // disconnect every module gets Unknown without reading the service, and every tile is
            // disabled because the running flag is false. Properties are read only when connected.
            // If any read throws, the remaining modules are skipped and the exception goes to
            // ExceptionListener.
            CommunicationService_PressureChanged(new PressurePoco() { Status = connected ? _communicationService.PressureProperties.Status : CommonDataEnumTypes.ModuleStatus.Unknown });
            CommunicationService_RobotChanged(new RobotPoco() { Status = connected ? _communicationService.RobotProperties.Status : CommonDataEnumTypes.ModuleStatus.Unknown });
            CommunicationService_ThermocyclerChanged(new ThermoPoco() { Id = CommonDataEnumTypes.ThermoID.TC1, Status = connected ? _communicationService.ThermocyclerProperties(CommonDataEnumTypes.ThermoID.TC1).Status : CommonDataEnumTypes.ModuleStatus.Unknown });
            CommunicationService_ThermocyclerChanged(new ThermoPoco() { Id = CommonDataEnumTypes.ThermoID.TC2, Status = connected ? _communicationService.ThermocyclerProperties(CommonDataEnumTypes.ThermoID.TC2).Status : CommonDataEnumTypes.ModuleStatus.Unknown });
            CommunicationService_OpticalChanged(new OpticalPoco() { Status = connected ? _communicationService.OpticalProperties.Status : CommonDataEnumTypes.ModuleStatus.Unknown });
            CommunicationService_LoadingModuleChanged(new LoadingPoco() { Status = connected ? _communicationService.LoadingModuleProperties.Status : CommonDataEnumTypes.ModuleStatus.Unknown });
        }
        catch (Exception ex)
        {
            ExceptionListener.ManageException(ex, nameof(CommunicationService_ConnectionChanged));
        }
    }

    private void CommunicationService_RobotChanged(RobotPoco robotPoco)
    {
        _robot.ModuleStatus = robotPoco.Status;
        UpdateRobotCommand();
    }
    
    private void CommunicationService_PressureChanged(PressurePoco pressurePoco)
    {
        _pressure.ModuleStatus = pressurePoco.Status;
        UpdatePressureCommand();
    }

    private void CommunicationService_ThermocyclerChanged(ThermoPoco thermoPoco)
    {
        // Any Id other than TC1 updates the second thermocycler tile.
        if (thermoPoco.Id == CommonDataEnumTypes.ThermoID.TC1)
        {
            _thermocycler1.ModuleStatus = thermoPoco.Status;
            UpdateThermocycler1Command();
        }
        else
        {
            _thermocycler2.ModuleStatus = thermoPoco.Status;
            UpdateThermocycler2Command();
        }
    }

    private void CommunicationService_OpticalChanged(OpticalPoco opticalPoco)
    {
        _optical.ModuleStatus = opticalPoco.Status;
        UpdateOpticalCommand();
    }

    private void CommunicationService_LoadingModuleChanged(LoadingPoco loadingPoco)
    {
        _loadingModule.ModuleStatus = loadingPoco.Status;
        UpdateLoadingModuleCommand();
    }
    
    /// <summary>
    /// The flag is set and the tile recomputed before the work starts, so the tile reads as
    /// disabled while the call runs.
    /// </summary>
    private void ExecuteInitializePressureCommand()
    {
        _initializePressureInProgress = true;
        UpdatePressureCommand();

        // The service call runs on a thread-pool thread. The continuation runs whether the call
        // succeeded or threw. It passes the task to ExceptionListener, then clears the flag and
        // recomputes the enabled state, also on a pool thread.
        Task.Run(() => {
            _communicationService.PressureInitialize();
        }).ContinueWith(t =>
        {
            ExceptionListener.ManageException(t, nameof(ExecuteInitializePressureCommand));
            _initializePressureInProgress = false;
            UpdatePressureCommand();
        });
    }
    
    /// <summary>
    /// Same sequence as pressure: set flag, recompute, initialize in the background, then report,
    /// clear and recompute.
    /// </summary>
    private void ExecuteInitializeRobotCommand()
    {
        _initializeRobotInProgress = true;
        UpdateRobotCommand();

        Task.Run(() => {
            _communicationService.RobotInitialize();
        }).ContinueWith(t =>
        {
            ExceptionListener.ManageException(t, nameof(ExecuteInitializeRobotCommand));
            _initializeRobotInProgress = false;
            UpdateRobotCommand();
        });
    }
    
    /// <summary>
    /// Same sequence, passing TC1 to the shared thermocycler call; the TC2 command below differs
    /// only in its Id and flag.
    /// </summary>
    private void ExecuteInitializeThermocycler1Command()
    {
        _initializeThermocycler1InProgress = true;
        UpdateThermocycler1Command();

        Task.Run(() => {
            _communicationService.ThermocyclerInitialize(CommonDataEnumTypes.ThermoID.TC1);
        }).ContinueWith(t =>
        {
            ExceptionListener.ManageException(t, nameof(ExecuteInitializeThermocycler1Command));
            _initializeThermocycler1InProgress = false;
            UpdateThermocycler1Command();
        });
    }
    
    private void ExecuteInitializeThermocycler2Command()
    {
        _initializeThermocycler2InProgress = true;
        UpdateThermocycler2Command();

        Task.Run(() => {
            _communicationService.ThermocyclerInitialize(CommonDataEnumTypes.ThermoID.TC2);
        }).ContinueWith(t =>
        {
            ExceptionListener.ManageException(t, nameof(ExecuteInitializeThermocycler2Command));
            _initializeThermocycler2InProgress = false;
            UpdateThermocycler2Command();
        });
    }
    
    /// <summary>
    /// Same sequence for the optical module.
    /// </summary>
    private void ExecuteInitializeOpticalCommand()
    {
        _initializeOpticalInProgress = true;
        UpdateOpticalCommand();

        Task.Run(() => {
            _communicationService.OpticalModuleInitialize();
        }).ContinueWith(t =>
        {
            ExceptionListener.ManageException(t, nameof(ExecuteInitializeOpticalCommand));
            _initializeOpticalInProgress = false;
            UpdateOpticalCommand();
        });
    }
    
    /// <summary>
    /// Same sequence for the loading module.
    /// </summary>
    private void ExecuteInitializeLoadingModuleCommand()
    {
        _initializeLoadingInProgress = true;
        UpdateLoadingModuleCommand();

        Task.Run(() => {
            _communicationService.LoadingModuleInitialize();
        }).ContinueWith(t =>
        {
            ExceptionListener.ManageException(t, nameof(ExecuteInitializeLoadingModuleCommand));
            _initializeLoadingInProgress = false;
            UpdateLoadingModuleCommand();
        });
    }

    /// <summary>
    /// Each check is running AND not initializing AND not InFault. For example, running with status
    /// Unknown and no initialization gives enabled, while InFault disables the tile regardless of
    /// the other two.
    /// </summary>
    private  void UpdateRobotCommand() => _robot.IsEnabled = _running && !_initializeRobotInProgress && _robot.ModuleStatus != CommonDataEnumTypes.ModuleStatus.InFault;
    private void UpdatePressureCommand() => _pressure.IsEnabled = _running && !_initializePressureInProgress && _pressure.ModuleStatus != CommonDataEnumTypes.ModuleStatus.InFault;
    private void UpdateThermocycler1Command() => _thermocycler1.IsEnabled = _running && !_initializeThermocycler1InProgress && _thermocycler1.ModuleStatus != CommonDataEnumTypes.ModuleStatus.InFault;
    private void UpdateThermocycler2Command() => _thermocycler2.IsEnabled = _running && !_initializeThermocycler2InProgress && _thermocycler2.ModuleStatus != CommonDataEnumTypes.ModuleStatus.InFault;
    private void UpdateOpticalCommand() => _optical.IsEnabled = _running && !_initializeOpticalInProgress && _optical.ModuleStatus != CommonDataEnumTypes.ModuleStatus.InFault;
    private  void UpdateLoadingModuleCommand() => _loadingModule.IsEnabled = _running && !_initializeLoadingInProgress && _loadingModule.ModuleStatus != CommonDataEnumTypes.ModuleStatus.InFault;

    /// <summary>
    /// Navigation in this drawer triggers no follow-up work.
    /// </summary>
    protected override void OnNavigationExecuted(INavigationCommand command) { }
    #endregion
}
