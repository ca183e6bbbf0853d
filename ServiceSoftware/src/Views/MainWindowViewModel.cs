/*
 * Drives the main window by mirroring the communication service's connection, instrument state and
 * mode, feature faults and manufacturing check results into bindable properties, mostly LED
 * colors. The constructor reads the current state once, then subscribes to six service events
 * whose handlers update the same fields. CloseWindows removes those subscriptions and disconnects,
 * so it belongs at the end of the instance's use. Every property setter ignores an unchanged value
 * and notifies otherwise. Setting IsMainServiceActived or HighestFeatureLevel also recomputes both
 * LED colors, and the navigation commands and detail-panel handler keep at most one of the
 * pressure and thermocycler flags true.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Windows.Media;
using CommonData.Data;
using CommonDataEnumTypes;
using CommunicationPocos;
using GalaSoft.MvvmLight.Messaging;
using GalvoTro.WPF.Core;
using GalvoTro.WPF.Core.Commands;
using ServiceSoftware.Interfaces;
using ServiceSoftware.Views.Feature;
using ServiceSoftware.Views.Pressure;
using ServiceSoftware.Views.Thermocycler;

namespace ServiceSoftware.Views;

internal class MainWindowViewModel : NotifierBase
{
    private readonly ICommunicationService _communicationService;

    private string _version;

    private bool _isMainServiceActived;

    private CommonDataEnumTypes.InstrumentState _instrumentState;

    private CommonDataEnumTypes.InstrumentMode _instrumentMode;

    private string _currentPanelName = "Main";

    private Color _color;
    private Color _colorFeaturesStatus;
    /// <summary>
    /// Fault level from GetHighestFeatureLevel; 0 means no feature is in fault, which shows the
    /// features LED green while the service is active.
    /// </summary>
    private int _highestFeatureLevel;

    private Color _benchThermocyclersManufacturingState;
    private Color _benchPressureManufacturingState;
    private Color _instrumentPressureManufacturingState;
    private Color _instrumentThermocyclersManufacturingState;

    private System.Boolean _ManufacturingModeIsEnabled;
    private bool _isPressureViewDisplayed;
    private bool _isThermoViewDisplayed;

    public MainWindowViewModel(ILeftDrawerNavigator leftDrawerNavigator, ICommunicationService communicationService, IMenuAdapterHolder menuAdapterHolder, IInformationBar informationBar)
    {
        LeftDrawerNavigator = leftDrawerNavigator;
        _communicationService = communicationService;
        MenuAdapterHolder = menuAdapterHolder;
        InformationBar = informationBar;

        Trace.TraceInformation("ServiceSoftware Launched");

        AssemblyFileVersionAttribute assemblyAttribute = (AssemblyFileVersionAttribute)Attribute.GetCustomAttribute(Assembly.GetEntryAssembly() ?? throw new InvalidOperationException(), typeof(AssemblyFileVersionAttribute));
        _version = "v" + assemblyAttribute.Version;

        // Initialize-all and feature-view commands are enabled only while the main service is
        // marked active, whereas pressure and thermocycler navigation are always enabled.
        InitializeAllCommand = new DelegateCommandLight(ExecuteInitializeAll, CanExecuteCommand);
        OpenFeatureView = new DelegateCommandLight(ExecuteOpenFeatureView, CanExecuteCommand);
        NavigatePressureCommand = new DelegateCommandLight(ExecuteNavigatePressure, () => true);
        NavigateThermoCommand = new DelegateCommandLight(ExecuteNavigateThermo, () => true);

        // Reads the connection once before subscribing, so the initial state shows even if no
        // event ever fires; when connected this also fills state, mode, fault level and the
        // manufacturing flag.
        OnConnectionChanged(_communicationService.IsMainServiceActive());
        // Needed because IsMainServiceActived only recomputes the LEDs when its value changes; if
        // the service starts inactive the flag stays false and the colors would keep their unset
        // defaults.
        UpdateLedLightStatusColor();

        _communicationService.MainServiceStatusChanged += OnMainServiceStatusChanged;
        _communicationService.ConnectionChanged += OnConnectionChanged;
        _communicationService.InstrumentStateChanged += OnInstrumentStateChanged;
        _communicationService.InstrumentModeChanged += OnInstrumentModeChanged;
        _communicationService.FeatureStatusChanged += OnFeaturesStatusChanged;
        _communicationService.ManufacturingStatusChanged += OnManufacturingStatusChanged;

        // Hiding the detail panel clears both flags, and showing it sets the one matching the
        // holder's Name; any other Name leaves both flags as they were.
        MenuAdapterHolder.ShouldDisplayDetailledPanelChanged += (s, e) => {
            if(!e)
            {
                IsPressureViewDisplayed = false;
                IsThermoViewDisplayed = false;
            }
            else if(MenuAdapterHolder.Name == "Pressure")
            {
                IsPressureViewDisplayed = true;
                IsThermoViewDisplayed = false;
            }
            else if (MenuAdapterHolder.Name == "Thermocyclers")
            {
                IsPressureViewDisplayed = false;
                IsThermoViewDisplayed = true;
            }
        };

        UpdateManufacturingStatus();
    }

    private void ExecuteNavigatePressure()
    {
        IsThermoViewDisplayed = false;
        IsPressureViewDisplayed = true;
        MenuAdapterHolder.RequestMainPanelNavigation<PressureView>();
    }

    public bool IsPressureViewDisplayed
    {
        get => _isPressureViewDisplayed;
        set
        {
            if (_isPressureViewDisplayed == value)
                return;
            _isPressureViewDisplayed = value;
            Notify(nameof(IsPressureViewDisplayed));
        }
    }

    public bool IsThermoViewDisplayed
    {
        get => _isThermoViewDisplayed;
        set
        {
            if (_isThermoViewDisplayed == value)
                return;
            _isThermoViewDisplayed = value;
            Notify(nameof(IsThermoViewDisplayed));
        }
    }

    private void ExecuteNavigateThermo()
    {
        IsThermoViewDisplayed = true;
        IsPressureViewDisplayed = false;
        MenuAdapterHolder.RequestMainPanelNavigation<ThermoView>();
    }

    private bool CanExecuteCommand()
    {
        // Reads the cached flag rather than querying the service, so the answer is only as current
        // as the last connection or status event.
        return _isMainServiceActived;
    }

    private void ExecuteInitializeAll()
    {
        _communicationService.InitializeAllModules();
    }
    
    private void ExecuteOpenFeatureView()
    {
        MenuAdapterHolder.RequestMainPanelNavigation<FeaturesView>();
    }

    /// <summary>
    /// Recomputes the four manufacturing LEDs, with bench using InStorage settings and instrument
    /// using Instrument settings, for the pressure and thermocycler checks; when the service is
    /// inactive nothing is queried and the colors keep their last values.
    /// </summary>
    private void UpdateManufacturingStatus()
    {
        if (_communicationService.IsMainServiceActive())
        {
            List<ManufacturingFunctionStatusPoco> manufacturingFunctions = _communicationService.GetManufacturingFunctionsStatus();

            // A function fails only when a status row matches both function and mode and reports
            // false, while a missing row counts as passing, so with no rows every LED turns green.
            // Example: one InStorage row for CheckTankPressurization with Status false makes the
            // bench pressure LED red while the instrument pressure LED stays green.
            bool AllFunctionsOk(ManufacturingFunction[] functions, SettingsMode mode)
            {
                foreach (ManufacturingFunction f in functions)
                {
                    // If several rows match, only the first one found decides.
                    ManufacturingFunctionStatusPoco manufacturingFunction = manufacturingFunctions.FirstOrDefault(mf => mf.Function == f && mf.SettingsMode == mode);
                    if (manufacturingFunction != null && manufacturingFunction.Status == false)
                        return false;
                }

                return true;
            }

            // Solenoids and PressureAdjust name no declared ManufacturingFunction, so no status
            // exists for them.
            ManufacturingFunction[] PRESSURE_FUNCTIONS = {
                ManufacturingFunction.CheckTankPressurization
            };

            // ThermocyclerAdjust, Absorbance and Cassette name no declared ManufacturingFunction,
            // so no status exists for them.
            ManufacturingFunction[] THERMOCYCLER_FUNCTIONS = {
                ManufacturingFunction.CheckThermocyclerPressurization
            };

            BenchPressureManufacturingState = AllFunctionsOk(PRESSURE_FUNCTIONS, SettingsMode.InStorage) ? Colors.Green : Colors.Red;
            InstrumentPressureManufacturingState = AllFunctionsOk(PRESSURE_FUNCTIONS, SettingsMode.Instrument) ? Colors.Green : Colors.Red;
            BenchThermocyclersManufacturingState = AllFunctionsOk(THERMOCYCLER_FUNCTIONS, SettingsMode.InStorage) ? Colors.Green : Colors.Red;
            InstrumentThermocyclersManufacturingState = AllFunctionsOk(THERMOCYCLER_FUNCTIONS, SettingsMode.Instrument) ? Colors.Green : Colors.Red;
        }
    }

    internal void CloseWindows()
    {
        // The video stream is stopped only while the service is marked active.
        if (IsMainServiceActived)
        {
            _communicationService.StopVideoStream();
        }

        // Forcing Stopped clears IsMainServiceActived, which turns the status LED red and the
        // features LED gray.
        OnMainServiceStatusChanged(ServiceControllerStatus.Stopped);

        // Unsubscribing before Disconnect keeps events raised while disconnecting from reaching
        // this view model.
        _communicationService.MainServiceStatusChanged -= OnMainServiceStatusChanged;
        _communicationService.ConnectionChanged -= OnConnectionChanged;
        _communicationService.InstrumentStateChanged -= OnInstrumentStateChanged;
        _communicationService.InstrumentModeChanged -= OnInstrumentModeChanged;
        _communicationService.FeatureStatusChanged -= OnFeaturesStatusChanged;
        _communicationService.ManufacturingStatusChanged -= OnManufacturingStatusChanged;

        _communicationService.Disconnect();
    }

    /// <summary>
    /// When disconnected, state and mode fall back to NotStarted and Unknown instead of keeping
    /// stale values, while the fault level and manufacturing flag are refreshed only when connected
    /// and so keep their last values.
    /// </summary>
    private void OnConnectionChanged(bool connected)
    {
        IsMainServiceActived = connected;
        InstrumentState = connected ? _communicationService.InstrumentState : CommonDataEnumTypes.InstrumentState.NotStarted;
        InstrumentMode = connected ? _communicationService.InstrumentMode : CommonDataEnumTypes.InstrumentMode.Unknown;

        UpdateManufacturingStatus();

        if (connected)
        {
            List<FeaturePoco> featuresInFault = _communicationService.GetFeatures(CommonDataEnumTypes.FeatureStatus.InFault);
            HighestFeatureLevel = GetHighestFeatureLevel(featuresInFault);
            // Boolean.Parse accepts only "True" or "False" in any letter case, with surrounding
            // white space allowed; other text throws FormatException and null throws
            // ArgumentNullException, which escapes this handler.
            ManufacturingModeIsEnabled = Boolean.Parse(_communicationService.GetManufacturingParameter("Manufacturing.Enabled"));
        }

        // Both commands depend on IsMainServiceActived, which may have just changed, so the UI is
        // told to re-query CanExecute.
        InitializeAllCommand.RaiseCanExecuteChanged();
        OpenFeatureView.RaiseCanExecuteChanged();
    }

    private void OnMainServiceStatusChanged(ServiceControllerStatus status)
    {
        // Any status other than Running, including StartPending or Paused, counts as inactive.
        IsMainServiceActived = status == ServiceControllerStatus.Running;
    }

    private void OnInstrumentStateChanged(InstrumentPoco instrumentPoco)
    {
        // A null payload is ignored, leaving the last state shown.
        if (instrumentPoco == null)
            return;
        
        InstrumentState = instrumentPoco.InstrumentState;
    }

    private void OnInstrumentModeChanged(InstrumentPoco instrumentPoco)
    {
        if (instrumentPoco == null)
            return;

        InstrumentMode = instrumentPoco.InstrumentMode;
    }
    
    private void OnManufacturingStatusChanged()
    {
        UpdateManufacturingStatus();
    }

    /// <summary>
    /// The payload itself is unused, because the full list of faulted features is fetched again so
    /// the level reflects all of them, not only the one that changed.
    /// </summary>
    private void OnFeaturesStatusChanged(FeaturePoco featurePoco)
    {
        List<FeaturePoco> featuresInFault = _communicationService.GetFeatures(CommonDataEnumTypes.FeatureStatus.InFault);
        HighestFeatureLevel = GetHighestFeatureLevel(featuresInFault);

        UpdateLedLightStatusColor();
    }

    /// <summary>
    /// Returns the smallest numeric Level among the faulted features, which
    /// UpdateLedLightStatusColor maps as 1 to red and larger values to orange. Example: levels 3
    /// and 1 give 1, and an empty list gives 0, the same as a feature whose Level is 0.
    /// </summary>
    private int GetHighestFeatureLevel(List<FeaturePoco> featuresInFault)
    {
        int level = int.MaxValue;

        foreach (FeaturePoco featurePoco in featuresInFault)
        {
            level = Math.Min(level, (int)featurePoco.Level);
        }

        // int.MaxValue survives only when the list is empty, so it maps to 0, the no-fault value.
        if (level == int.MaxValue)
        {
            level = 0;
        }

        return level;
    }

    private void UpdateLedLightStatusColor()
    {
        LedLightStatusColor = _isMainServiceActived ? Colors.Green : Colors.Red;

        // With the service inactive the features LED is gray whatever the level; otherwise 0 gives
        // green, 1 gives red, and any other value, negatives included, gives orange.
        LedLightFeaturesStatusColor = _isMainServiceActived ? (_highestFeatureLevel == 0 ? Colors.Green :
            _highestFeatureLevel == 1 ? Colors.Red : Colors.Orange) : Colors.Gray;
    }

    public IDelegateCommandLight OpenFeatureView { get; }
    
    public IDelegateCommandLight InitializeAllCommand { get; }
    public IDelegateCommandLight NavigatePressureCommand { get; }
    public IDelegateCommandLight NavigateThermoCommand { get; }
    public ICommunicationService CommunicationService
    {
        get => _communicationService;
        set
        {
            if (_communicationService == value)
                return;
            Notify(nameof(CommunicationService));
        }
    }
    
    public Color LedLightStatusColor
    {
        get => _color;
        set
        {
            if (_color == value)
                return;
            _color = value;
            Notify(nameof(LedLightStatusColor));
        }
    }
    
    public Color BenchPressureManufacturingState
    {
        get => _benchPressureManufacturingState;
        set
        {
            if (_benchPressureManufacturingState == value)
                return;
            _benchPressureManufacturingState = value;
            Notify(nameof(BenchPressureManufacturingState));
        }
    }
    
    public Color BenchThermocyclersManufacturingState
    {
        get => _benchThermocyclersManufacturingState;
        set
        {
            if (_benchThermocyclersManufacturingState == value)
                return;
            _benchThermocyclersManufacturingState = value;
            Notify(nameof(BenchThermocyclersManufacturingState));
        }
    }
    
    public Color InstrumentPressureManufacturingState
    {
        get => _instrumentPressureManufacturingState;
        set
        {
            if (_instrumentPressureManufacturingState == value)
                return;
            _instrumentPressureManufacturingState = value;
            Notify(nameof(InstrumentPressureManufacturingState));
        }
    }
    
    public Color InstrumentThermocyclersManufacturingState
    {
        get => _instrumentThermocyclersManufacturingState;
        set
        {
            if (_instrumentThermocyclersManufacturingState == value)
                return;
            _instrumentThermocyclersManufacturingState = value;
            Notify(nameof(InstrumentThermocyclersManufacturingState));
        }
    }

    public Color LedLightFeaturesStatusColor
    {
        get => _colorFeaturesStatus;
        set
        {
            if (_colorFeaturesStatus == value)
                return;
            _colorFeaturesStatus = value;
            Notify(nameof(LedLightFeaturesStatusColor));
        }
    }
    
    /// <summary>
    /// Colors are recomputed before Notify, so listeners of this property already see LEDs matching
    /// the new level.
    /// </summary>
    public int HighestFeatureLevel
    {
        get => _highestFeatureLevel;
        set
        {
            if (_highestFeatureLevel == value)
                return;
            _highestFeatureLevel = value;
            UpdateLedLightStatusColor();
            Notify(nameof(HighestFeatureLevel));
        }
    }

    public CommonDataEnumTypes.InstrumentState InstrumentState
    {
        get => _instrumentState;
        set
        {
            if (value == _instrumentState)
                return;
            _instrumentState = value;
            Notify(nameof(InstrumentState));
        }
    }

    public CommonDataEnumTypes.InstrumentMode InstrumentMode
    {
        get => _instrumentMode;
        set
        {
            if (_instrumentMode == value)
                return;
            _instrumentMode = value;
            Notify(nameof(InstrumentMode));
        }
    }

    public ILeftDrawerNavigator LeftDrawerNavigator { get; }
    
    public IMenuAdapterHolder MenuAdapterHolder { get; }

    public IInformationBar InformationBar { get; }

    public string Version
    {
        get => _version;
        set
        {
            if (_version == value)
                return;
            _version = value;
            Notify(nameof(Version));
        }
    }

    /// <summary>
    /// The backing field is assigned before UpdateLedLightStatusColor, which reads it rather than
    /// the property.
    /// </summary>
    public bool IsMainServiceActived
    {
        get => _isMainServiceActived;
        set
        {
            if (_isMainServiceActived == value)
                return;
            _isMainServiceActived = value;
            UpdateLedLightStatusColor();
            Notify(nameof(IsMainServiceActived));
        }
    }

    public string CurrentPanelName
    {
        get => _currentPanelName;
        set
        {
            if (_currentPanelName != value)
            {
                _currentPanelName = value;
                this.Notify(nameof(CurrentPanelName));
            }
        }
    }

    /// <summary>
    /// Filled from the Manufacturing.Enabled parameter on each connection and stays false until one
    /// succeeds.
    /// </summary>
    public Boolean ManufacturingModeIsEnabled
    {
        get => _ManufacturingModeIsEnabled;
        set
        {
            if (_ManufacturingModeIsEnabled == value)
                return;
            _ManufacturingModeIsEnabled = value;
            Notify(nameof(ManufacturingModeIsEnabled));
        }
    }
}
