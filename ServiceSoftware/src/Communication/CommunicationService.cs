#region usings

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using CommonData;
using CommonData.Machine;
using CommunicationInterfaces;
using CommunicationPocos;
using GalvoTro.Communication.Grpc.Client;
using GalvoTro.Communication.Grpc.Shared;
using GalvoTro.Tracer;
using GalvoTro.Tracer.Listener.Traces;
using ServiceSoftware.Configuration;
using ServiceSoftware.Interfaces;
using ServiceSoftware.Resources.Helpers;

#endregion

namespace ServiceSoftware.Communication
{
    /// <summary>
    /// Class for calling the proxy's functions
    /// </summary>
    public class CommunicationService : ICommunicationService, IDisposable
    {
        #region fields

        #region private

        private ConnectionState _connectionState;
        private readonly IClientProxy _clientProxy;
        private readonly IInternalTraceSourceCommunication _traceSourceCommunication;

        private readonly ILogHandlerCommunication _clientLogHandler;
        private readonly IRobotCommunication _clientRobot;
        private readonly IPressureCommunication _clientPressure;
        private readonly ICommunicationModel _communicationModel;
        private readonly IThermoCommunication _clientThermo;
        private readonly IGlobalInstrumentCommunication _clientGlobalInstrument;
        private readonly IOpticalCommunication _clientOptical;
        private readonly ILoadingModuleCommunication _clientLoadingModule;
        private readonly IIMFCommunication _clientImf;
        private readonly ILedsBlockCommunication _clientLedsBlock;
        private readonly IAxisDriverCommunication _clientAxisDriver;
        private readonly IBoardDriverCommunication _clientBoardDriver;
        private readonly IFeaturesCommunication _clientFeatures;
        private readonly IPowerMeterCommunication _clientPowerMeter;
        private readonly IManufacturingCommunication _clientManufacturing;


        #endregion private

        #region events

        public event Action<bool> ConnectionChanged;
        public event Action<ServiceControllerStatus> MainServiceStatusChanged;
        public event Action<PressurePoco> PressureChanged;
        public event Action<RobotPoco> RobotChanged;
        public event Action<ThermoPoco> ThermocyclerChanged;
        public event Action<ThermoPoco> ThermoChanged;
        public event Action<CameraPoco> CameraChanged;
        public event Action<CameraParametersPoco> ParametersSetChanged;
        public event Action CameraInfoVersionLoaded;
        public event Action ManufacturingActionCompleted;
        public event Action<RoboticPoco> RoboticChanged;
        public event Action<OpticalPoco> OpticalChanged;
        public event Action<ImagePoco> NewImage;
        public event Action<LoadingPoco> LoadingModuleChanged;
        public event Action<LoadingBarcodesPoco> DetectedBarcodes;
        public event Action<InstrumentPoco> InstrumentStateChanged;
        public event Action<InstrumentPoco> InstrumentModeChanged;
        public event Action<InstrumentPoco> ShutdownStateChanged;
        public event Action<InstrumentPoco> SerialNumberChanged;
        public event Action<FeaturePoco> FeatureStatusChanged;
        public event Action ManufacturingStatusChanged;
        public event Action<FlatFieldCalibrationProgressPoco> FlatFieldCalibrationProgress;
        public event Action<FlatFieldNewCorrectionPoco> FlatFieldCalibrationNewCorrection;
        public event Action<AutoAdjustLedPositionPoco> NewValueAutoAdjustLedPositions;
        public event Action<AutoAdjustLedCurrentPoco> NewValueAutoAdjustLedCurrents;
        public event Action<ExceptionPoco> OpticalExceptionOccured;
        public event Action<ZFocusPoco> NewFocusPointCalculated;
        public event Action WhiteLedSwitchOff;

        #endregion events

        #region public

        /// <summary>
        /// Global timer of service software
        /// </summary>
        public DispatcherTimer GlobalTimer { get; private set; }

        #endregion public

        #endregion fields

        #region Constructor

        public CommunicationService(IClientProxy clientProxy, IInternalTraceSourceCommunication traceSourceCommunication,
            ILogHandlerCommunication clientLogHandler,
            IRobotCommunication clientRobot, IPressureCommunication clientPressure,
            IThermoCommunication clientThermo, IGlobalInstrumentCommunication clientGlobalInstrument,
            IOpticalCommunication clientOptical, ILoadingModuleCommunication clientLoadingModule,
            IIMFCommunication clientImf, ILedsBlockCommunication clientledsBlock,
            ICommunicationModel communicationModel, IAxisDriverCommunication axisDriverCommunication,
            IBoardDriverCommunication boardDriverCommunication,
            IFeaturesCommunication clientFeatures, IPowerMeterCommunication clientPowerMeter,
            IManufacturingCommunication clientManufacturing)
        {
            _clientProxy = clientProxy;
            _traceSourceCommunication = traceSourceCommunication;

            _clientLogHandler = clientLogHandler;
            _clientRobot = clientRobot;
            _clientPressure = clientPressure;
            _clientThermo = clientThermo;
            _clientGlobalInstrument = clientGlobalInstrument;
            _clientOptical = clientOptical;
            _clientLoadingModule = clientLoadingModule;
            _clientImf = clientImf;
            _clientLedsBlock = clientledsBlock;
            _communicationModel = communicationModel;
            _clientAxisDriver = axisDriverCommunication;
            _clientBoardDriver = boardDriverCommunication;
            _clientFeatures = clientFeatures;
            _clientPowerMeter = clientPowerMeter;
            _clientManufacturing = clientManufacturing;

            // One-second tick; the timer is created stopped and is only started once a connection
            // is reported.
            GlobalTimer = new DispatcherTimer { Interval = new TimeSpan(0, 0, 1) };
        }

        #endregion Constructor

        #region public methods

        /// <summary>
        /// Connect the client to main service.
        /// </summary>
        public void Connect()
        {
            // Connecting can block while the service is unreachable, so it is kept off the UI
            // thread.
            Task.Run(() => // task to connect to the service from an external thread
            {
                try
                {
                    ConnectWrapped();
                }
                catch (Exception e)
                {
                    Trace.TraceError(e.ToString());
                }
            });
        }

        private void ConnectWrapped()
        {
            // The first callback runs when the controller service starts or becomes reachable and
            // the second when it stops; each connection cycle attaches every handler once and the
            // detach list mirrors it, so a handler added to one list and not the other is either
            // attached twice on the next reconnect and fires twice, or keeps firing after the
            // service stops.
            _clientProxy.RegisterCallbacksOnConnectionChanged(() => // when service starts or stops
            {
                _traceSourceCommunication.OnTracesSent += TracerOnTracesSent;

                _clientLogHandler.LogsReceived += LogHandlerOnLogsReceived;

                _clientPressure.OnPropertyChanged += PressureOnChanged;
                _clientRobot.OnPropertyChanged += RobotOnChanged;
                _clientThermo.OnPropertyChanged += ThermocyclerOnChanged;
                _clientLoadingModule.OnPropertyChanged += LoadingModuleOnChanged;
                _clientLoadingModule.DetectedBarcodes += OnDetectedBarcodes;
                _clientOptical.OnPropertyChanged += OpticalOnChanged;
                _clientOptical.NewImageAvailable += OnNewImageAvailable;
                _clientOptical.ParametersSetChanged += ParametersSetOnChanged;
                _clientOptical.ExceptionOccured += OpticalOnExceptionOccured;
                _clientOptical.CameraInfoVersionLoaded += OnCameraInfoVersionLoaded;

                _clientManufacturing.ManufacturingActionCompleted += OnManufacturingActionCompleted;

                _clientGlobalInstrument.InstrumentStateChanged += GlobalInstrumentOnStateChanged;
                _clientGlobalInstrument.InstrumentModeChanged += GlobalInstrumentOnModeChanged;
                _clientGlobalInstrument.ExceptionOccured += GlobalInstrumentOnExceptionOccured;
                _clientGlobalInstrument.ShutdownStateChanged += GlobalInstrumentOnShutdownStateChanged;
                _clientGlobalInstrument.SerialNumberChanged += GlobalInstrumentOnSerialNumberChanged;
                _clientGlobalInstrument.ThermocyclingStatusChanged += GlobalInstrumentOnThermocyclingStatusChanged;
                _clientGlobalInstrument.FlatFieldCalibrationProgress += GlobalInstrumentFlatFieldCalibrationProgress;
                _clientGlobalInstrument.FlatFieldNewCorrection += GlobalInstrumentFlatFieldNewCorrection;
                _clientGlobalInstrument.NewFocusPointCalculated += GlobalInstrument_OnNewFocusPointCalculated;

                _clientFeatures.FeatureStatusChanged += FeatureOnStatusChanged;
                
                _clientOptical.NewValueAutoAdjustLedPosition += OnClientOpticalNewValueAutoAdjustLedPosition;
                _clientOptical.NewValueAutoAdjustLedCurrent += OnClientOpticalNewValueAutoAdjustLedCurrent;

                _clientLedsBlock.WhiteLedSwitchOff += OnWhiteLedSwitchOff;
            }, () =>
            {
                _traceSourceCommunication.OnTracesSent -= TracerOnTracesSent;

                _clientLogHandler.LogsReceived -= LogHandlerOnLogsReceived;

                _clientPressure.OnPropertyChanged -= PressureOnChanged;
                _clientRobot.OnPropertyChanged -= RobotOnChanged;
                _clientThermo.OnPropertyChanged -= ThermocyclerOnChanged;
                _clientLoadingModule.OnPropertyChanged -= LoadingModuleOnChanged;
                _clientLoadingModule.DetectedBarcodes -= OnDetectedBarcodes;
                _clientOptical.OnPropertyChanged -= OpticalOnChanged;
                _clientOptical.NewImageAvailable -= OnNewImageAvailable;
                _clientOptical.ParametersSetChanged -= ParametersSetOnChanged;
                _clientOptical.ExceptionOccured -= OpticalOnExceptionOccured;
                _clientOptical.CameraInfoVersionLoaded -= OnCameraInfoVersionLoaded;

                _clientManufacturing.ManufacturingActionCompleted -= OnManufacturingActionCompleted;

                _clientGlobalInstrument.InstrumentStateChanged -= GlobalInstrumentOnStateChanged;
                _clientGlobalInstrument.InstrumentModeChanged -= GlobalInstrumentOnModeChanged;
                _clientGlobalInstrument.ExceptionOccured -= GlobalInstrumentOnExceptionOccured;
                _clientGlobalInstrument.ShutdownStateChanged -= GlobalInstrumentOnShutdownStateChanged;
                _clientGlobalInstrument.SerialNumberChanged -= GlobalInstrumentOnSerialNumberChanged;
                _clientGlobalInstrument.ThermocyclingStatusChanged -= GlobalInstrumentOnThermocyclingStatusChanged;
                _clientGlobalInstrument.NewFocusPointCalculated -= GlobalInstrument_OnNewFocusPointCalculated;
                _clientGlobalInstrument.FlatFieldCalibrationProgress -= GlobalInstrumentFlatFieldCalibrationProgress;
                _clientGlobalInstrument.FlatFieldNewCorrection -= GlobalInstrumentFlatFieldNewCorrection;

                _clientFeatures.FeatureStatusChanged -= FeatureOnStatusChanged;
                _clientOptical.NewValueAutoAdjustLedPosition -= OnClientOpticalNewValueAutoAdjustLedPosition;
                _clientOptical.NewValueAutoAdjustLedCurrent -= OnClientOpticalNewValueAutoAdjustLedCurrent;

                _clientLedsBlock.WhiteLedSwitchOff -= OnWhiteLedSwitchOff;
            });
            // The state handler is attached before Connect is called so the first Connected event
            // is not missed.
            _clientProxy.ConnectionStateChanged += OnConnectionStateChanged;

            // Connect runs on a thread-pool task from Connect(); any exception here is only traced
            // and never reaches the caller, so the UI learns about success or failure only through
            // ConnectionChanged.
            _clientProxy.Connect(ServiceSoftwareConstants.CLIENT_NAME, null);
        }

        public void Disconnect()
        {
            // Disconnect is ignored unless currently connected, so calling it twice or while
            // connecting does nothing; the state is set to Disconnected first so trace forwarding
            // stops before the proxy closes.
            if (_connectionState == ConnectionState.Connected)
            {
                _connectionState = ConnectionState.Disconnected;
                _clientProxy.Disconnect();
            }
        }

        public bool IsMainServiceActive()
        {
            // Reports only the cached connection state; it does not query the Windows service.
            return _connectionState == ConnectionState.Connected;
        }

        /// <summary>
        /// return the status of the service NX700 / QX700 Controller
        /// </summary>
        public ServiceControllerStatus QX700ControllerStatus => MachineManager.GetQX700ControllerStatus();

        /// <summary>
        /// Restart service NX700 / QX700
        /// </summary>
        public void RestartQX700Controller()
        {
            _clientGlobalInstrument.RestartController();
        }

        /// <summary>
        /// Stop service NX700 / QX700
        /// </summary>
        public void StopQX700Controller()
        {
            _clientGlobalInstrument.StopController();
        }

        /// <summary>
        /// Switch between modes : Experiment/Maintenance
        /// </summary>
        public void SwitchInstrumentMode()
        {
            _clientGlobalInstrument.SwitchInstrumentMode();
        }

        /// <summary>
        /// Launch all modules initializations
        /// </summary>
        public void InitializeAllModules()
        {
            _clientGlobalInstrument.InitializeAllModules();
        }

        /// <summary>
        /// Launch a global stop of all modules.
        /// </summary>
        public void StopAll()
        {
            _clientGlobalInstrument.StopAll();
        }

        /// <summary>
        /// Launch a global stop of all modules and then turn off the machine.
        /// </summary>
        public void PrepareShutdown(bool openDoor)
        {
            _clientGlobalInstrument.PrepareShutdown(openDoor);
        }

        /// <summary>
        /// Return the current mode : Experiment/Maintenance/Shutdown/etc.
        /// </summary>
        public CommonDataEnumTypes.InstrumentMode InstrumentMode => _clientGlobalInstrument.InstrumentMode();

        /// <summary>
        /// Returns the current state of the instrument
        /// </summary>
        public CommonDataEnumTypes.InstrumentState InstrumentState => _clientGlobalInstrument.InstrumentState();

        /// <summary>
        /// Returns the current state of the shutdown sequence
        /// </summary>
        public CommonDataEnumTypes.ShutdownState ShutdownState => _clientGlobalInstrument.ShutdownState();

        public void StartThermoCycle(RoboticPoco roboticPoco)
        {
            _clientGlobalInstrument.StartThermoCycleService(roboticPoco);
        }

        public void StopThermoCycle(RoboticPoco roboticPoco)
        {
            _clientGlobalInstrument.StopThermoCycle(roboticPoco);
        }

        public RoboticCmdPoco LaunchFlatFieldCalibration(int selectedLed)
        {
            return _clientGlobalInstrument.LaunchFlatFieldCalibration(selectedLed);
        }

        public void StopFlatFieldSequence()
        {
            _clientGlobalInstrument.StopFlatFieldSequence();
        }

        /// <summary>
        /// Get amplification duration and elapsed time
        /// </summary>
        /// <returns></returns>
        public TCProgramsProgressPoco GetAmplificationProgress()
        {
            return _clientGlobalInstrument.GetAmplificationProgress();
        }

        /// <summary>
        /// Get the instrument's serial number
        /// </summary>
        public string GetSerialNumber()
        {
            return _clientGlobalInstrument.GetSerialNumber();
        }

        /// <summary>
        /// Set the instrument's serial number
        /// </summary>
        /// <param name="instrumentPoco"></param>
        public void SetSerialNumber(InstrumentPoco instrumentPoco)
        {
            _clientGlobalInstrument.SetSerialNumber(instrumentPoco);
        }

        /// <summary>
        /// Save in identity the disabled thermocyclers.
        /// </summary>
        /// <param name="instrumentPoco"></param>
        public void SetDisabledThermocycler(InstrumentPoco instrumentPoco)
        {
            _clientGlobalInstrument.SetDisabledThermocycler(instrumentPoco);
        }

        /// <summary>
        /// Get the list of disabled thermocyclers.
        /// </summary>
        public InstrumentPoco GetDisabledThermocycler()
        {
            return _clientGlobalInstrument.GetDisabledThermocycler();
        }

        /// <summary>
        /// Get the instrument's licence information
        /// </summary>
        public LicensePoco GetLicense()
        {
            return _clientGlobalInstrument.GetLicenseInfo();
        }

        /// <summary>
        /// Open the door
        /// </summary>
        public void OpenDoor()
        {
            _clientGlobalInstrument.OpenDoor();
        }

        /// <summary>
        /// Get the properties of the door
        /// </summary>
        public DoorPoco GetDoorProperties()
        {
            return _clientGlobalInstrument.GetDoorProperties();
        }

        #region boardDriver

        /// <summary>
        /// Returns properties of BoardDriver for a given BoardID
        /// </summary>
        /// <param name="Board"></param>
        /// <returns></returns>
        public ElecBoardPropertiesPoco ElecBoardProperties(CommonDataEnumTypes.ElectronicBoardID Board)
        {
            return _clientBoardDriver.GetProperties(Board);
        }

        public RoboticCmdPoco LaunchDownloadFirmware(CommonDataEnumTypes.ElectronicBoardID Board)
        {
            return _clientBoardDriver.LaunchDownloadFirmware(Board);
        }

        #endregion

        #region AxisDriver

        public RoboticCmdPoco AxisAbsoluteMove(
        CommonDataEnumTypes.RoboticAxisID Axis,
        uint AbsPos,
        CommonDataEnumTypes.CallingMode callingMode)
        {
            return _clientAxisDriver.AbsoluteMove(Axis, AbsPos, callingMode);

        }

        public RoboticCmdPoco AxisAbsoluteMoveMm(
            CommonDataEnumTypes.RoboticAxisID Axis,
            float AbsPos,
            CommonDataEnumTypes.CallingMode callingMode)
        {
            return _clientAxisDriver.AbsoluteMoveMm(Axis, AbsPos, callingMode);
        }

        public RoboticCmdPoco AxisRelativeMove(
            CommonDataEnumTypes.RoboticAxisID Axis,
            uint Pos,
            byte Direction,
            CommonDataEnumTypes.CallingMode callingMode)
        {
            return _clientAxisDriver.RelativeMove(Axis, Pos, Direction, callingMode);
        }

        public RoboticCmdPoco AxisRelativeMoveMm(
            CommonDataEnumTypes.RoboticAxisID Axis,
            float Pos,
            byte Direction, 
            CommonDataEnumTypes.CallingMode callingMode)
        {
            return _clientAxisDriver.RelativeMoveMm(Axis, Pos, Direction, callingMode);
        }

        public RoboticCmdPoco AxisHomeSearch(
            CommonDataEnumTypes.RoboticAxisID Axis,
            CommonDataEnumTypes.CallingMode callingMode)
        {
            return _clientAxisDriver.HomeSearch(Axis, callingMode);
        }

        public RoboticCmdPoco AxisGoHomePosition(
            CommonDataEnumTypes.RoboticAxisID Axis,
            CommonDataEnumTypes.CallingMode callingMode)
        {
            return _clientAxisDriver.GoHomePosition(Axis, callingMode);
        }

        public void AxisFreeWheel(CommonDataEnumTypes.RoboticAxisID Axis)
        {
            _clientAxisDriver.FreeWheel(Axis);
        }

        public void AxisSoftStopAndHold(CommonDataEnumTypes.RoboticAxisID Axis)
        {
            _clientAxisDriver.SoftStopAndHold(Axis);
        }

        public bool AxisIsFreeWheel(CommonDataEnumTypes.RoboticAxisID Axis)
        {
            return _clientAxisDriver.IsFreeWheel(Axis);
        }

        public bool AxisIsPositionOK(CommonDataEnumTypes.RoboticAxisID Axis)
        {
            return _clientAxisDriver.IsPositionOK(Axis);
        }

        public bool AxisHomeSensorActive(CommonDataEnumTypes.RoboticAxisID Axis)
        {
            return _clientAxisDriver.HomeSensorActive(Axis);
        }

        public float AxisGetPositionMm(CommonDataEnumTypes.RoboticAxisID Axis)
        {
            return _clientAxisDriver.GetPositionMm(Axis);
        }

        public void AxisSetMPS(CommonDataEnumTypes.RoboticAxisID Axis, CommonDataEnumTypes.MovementSet MPS)
        {
            _clientAxisDriver.SetMPS(Axis, MPS);
        }

        #endregion

        #region robot

        /// <summary>
        /// Check if the command is finished
        /// </summary>
        /// <param name="roboticCmd"></param>
        /// <returns></returns>
        public RoboticCmdPoco CheckRobotCmdStatus(RoboticCmdPoco roboticCmd)
        {
            return _clientRobot.CheckRobotCmdStatus(roboticCmd);
        }

        /// <summary>
        /// Returns properties of robot
        /// </summary>
        public RobotPoco RobotProperties => _clientRobot.GetProperties();

        public void RobotInitialize()
        {
            _clientRobot.Initialize();
        }

        /// <summary>
        /// Activate or deactivate the pinch system
        /// </summary>
        public RoboticCmdPoco MovePinch(CommonDataEnumTypes.PinchRequest request, CommonDataEnumTypes.CallingMode callingMode)
        {
            return _clientRobot.MovePinchCommand(request, callingMode);
        }

        public void RobotSetPinchState(CommonDataEnumTypes.PinchRequest state)
        {
            _clientRobot.SetPinchState(state);
        }

        public CommonDataEnumTypes.PinchStatus RobotGetPinchState()
        {
            return _clientRobot.GetPinchState();
        }

        public ChipInPinchPoco GetChipInPinchState()
        {
            return _clientRobot.GetChipInPinchState();
        }

        /// <summary>
        /// Compute and save in parameters the position of all tiles of a given chip.
        /// </summary>
        /// <param name="chip"></param>
        /// <param name="zB_Position"></param>
        /// <param name="zG_Position"></param>
        public int ComputeAndSaveChipTilesZPositions(CommonDataEnumTypes.ChipType chip, float zB_Position, float zG_Position)
        {
            return _clientRobot.ComputeAndSaveChipTilesZPositions(chip, zB_Position, zG_Position);
        }

        /// <summary>
        /// Compute and save in the correct chip parameter the position of all tiles of a given chip.
        /// </summary>
        public int ComputeAndSaveChipTilesXYPositions(CommonDataEnumTypes.Tile_XYPosition tile_xyPos, float value)
        {
            return _clientRobot.ComputeAndSaveChipTilesXYPositions(tile_xyPos, value);
        }

        /// <summary>
        /// Save the current robot positions to the parameters
        /// </summary>
        /// <param name="locationToSave"></param>
        /// <param name="saveZPosition"></param>
        public void SaveCurrentPositionInParameters(CommonDataEnumTypes.RoboticLocation locationToSave, bool saveZPosition = true)
        {
            _clientRobot.SaveCurrentPositionInParameters(locationToSave, saveZPosition);
        }

        /// <summary>
        /// Override the position parameter of a location with the given position
        /// </summary>
        /// <param name="position"></param>
        /// <param name="locationToSave"></param>
        public void OverridePositionParameterValue((float, float, float) position, CommonDataEnumTypes.RoboticLocation locationToSave)
        {
            // The tuple is wrapped in a location poco because the remote call only accepts that
            // type.
            LocationPositionPoco loc = new LocationPositionPoco() { SelectedLocationPosition = position };
            _clientRobot.OverridePositionParameterValue(loc, locationToSave);
        }

        /// <summary>
        /// Get roboticLocation Position
        /// </summary>
        /// <param name="location"></param>
        /// <returns></returns>
        public LocationPositionPoco GetRoboticLocationPosition(CommonDataEnumTypes.RoboticLocation location)
        {
            return _clientRobot.GetRoboticLocationPosition(location);
        }

        /// <summary>
        /// Get current robot position
        /// </summary>
        /// <returns></returns>
        public LocationPositionPoco GetCurrentPosition()
        {
            return _clientRobot.GetCurrentPosition();
        }

        /// <summary>
        /// Move Robot to defined location
        /// </summary>
        /// <param name="To"></param>
        /// <param name="approach"></param>
        /// <returns></returns>
        public RoboticCmdPoco GoToLocation(CommonDataEnumTypes.RoboticLocation To, bool approach)
        {
            return _clientRobot.GoToLocation(To, approach);
        }

        /// <summary>
        /// Lock or unlock the lid of a specific thermocycler
        /// </summary>
        /// <param name="thermo"></param>
        /// <param name="request"></param>
        /// <param name="mode"></param>
        /// <returns></returns>
        public RoboticCmdPoco MoveLid(CommonDataEnumTypes.ThermoID thermo, CommonDataEnumTypes.LidRequest request, CommonDataEnumTypes.CallingMode mode, bool throwException = false)
        {
            return _clientRobot.MoveLid(thermo, request, mode, throwException);
        }

        /// <summary>
        /// Return the lock and closed statuses of the lids
        /// </summary>
        /// <returns></returns>
        public RobotPoco GetLidsStatuses()
        {
            return _clientRobot.GetLidsStatuses();
        }

        /// <summary>
        /// Move a chip from a specific location to another one
        /// </summary>
        /// <param name="From"></param>
        /// <param name="To"></param>
        /// <returns></returns>
        public RoboticCmdPoco MoveChip(CommonDataEnumTypes.RoboticLocation From, CommonDataEnumTypes.RoboticLocation To, CommonDataEnumTypes.MovementSet movementSet)
        {
            return _clientRobot.MoveChip(From, To, movementSet);
        }

        /// <summary>
        /// Move a chip from a specific location to the camera at position relative to requested image
        /// </summary>
        /// <param name="From">Original location on the worktable</param>
        /// <param name="tile">Chamber of the chip (A1 to H2)</param>
        /// <param name="image">Type of image</param>
        /// <param name="zOffset">Offset in mm relative to the Z focus point</param>
        /// <returns></returns>
        public RoboticCmdPoco MoveRubyTileToCamera(
            CommonDataEnumTypes.RoboticLocation From,
            CommonDataEnumTypes.RubyChamber tile,
            CommonDataEnumTypes.RubyTileImage image,
            float zOffset = 0)
        {
            // The nested switches map every tile to its own location for each image type; an image
            // type or tile not listed leaves the enum default, which is then passed on as the
            // target location.
            CommonDataEnumTypes.RoboticLocation location = default;

            switch (image)
            {
                case CommonDataEnumTypes.RubyTileImage.i1:
                    switch (tile)
                    {
                        case CommonDataEnumTypes.RubyChamber.A1: location = CommonDataEnumTypes.RoboticLocation.RubyTile_A1_1; break;
                        case CommonDataEnumTypes.RubyChamber.A2: location = CommonDataEnumTypes.RoboticLocation.RubyTile_A2_1; break;
                        case CommonDataEnumTypes.RubyChamber.B1: location = CommonDataEnumTypes.RoboticLocation.RubyTile_B1_1; break;
                        case CommonDataEnumTypes.RubyChamber.B2: location = CommonDataEnumTypes.RoboticLocation.RubyTile_B2_1; break;
                        case CommonDataEnumTypes.RubyChamber.C1: location = CommonDataEnumTypes.RoboticLocation.RubyTile_C1_1; break;
                        case CommonDataEnumTypes.RubyChamber.C2: location = CommonDataEnumTypes.RoboticLocation.RubyTile_C2_1; break;
                        case CommonDataEnumTypes.RubyChamber.D1: location = CommonDataEnumTypes.RoboticLocation.RubyTile_D1_1; break;
                        case CommonDataEnumTypes.RubyChamber.D2: location = CommonDataEnumTypes.RoboticLocation.RubyTile_D2_1; break;
                        case CommonDataEnumTypes.RubyChamber.E1: location = CommonDataEnumTypes.RoboticLocation.RubyTile_E1_1; break;
                        case CommonDataEnumTypes.RubyChamber.E2: location = CommonDataEnumTypes.RoboticLocation.RubyTile_E2_1; break;
                        case CommonDataEnumTypes.RubyChamber.F1: location = CommonDataEnumTypes.RoboticLocation.RubyTile_F1_1; break;
                        case CommonDataEnumTypes.RubyChamber.F2: location = CommonDataEnumTypes.RoboticLocation.RubyTile_F2_1; break;
                        case CommonDataEnumTypes.RubyChamber.G1: location = CommonDataEnumTypes.RoboticLocation.RubyTile_G1_1; break;
                        case CommonDataEnumTypes.RubyChamber.G2: location = CommonDataEnumTypes.RoboticLocation.RubyTile_G2_1; break;
                        case CommonDataEnumTypes.RubyChamber.H1: location = CommonDataEnumTypes.RoboticLocation.RubyTile_H1_1; break;
                        case CommonDataEnumTypes.RubyChamber.H2: location = CommonDataEnumTypes.RoboticLocation.RubyTile_H2_1; break;
                    }
                    break;
                case CommonDataEnumTypes.RubyTileImage.i2:
                    switch (tile)
                    {
                        case CommonDataEnumTypes.RubyChamber.A1: location = CommonDataEnumTypes.RoboticLocation.RubyTile_A1_2; break;
                        case CommonDataEnumTypes.RubyChamber.A2: location = CommonDataEnumTypes.RoboticLocation.RubyTile_A2_2; break;
                        case CommonDataEnumTypes.RubyChamber.B1: location = CommonDataEnumTypes.RoboticLocation.RubyTile_B1_2; break;
                        case CommonDataEnumTypes.RubyChamber.B2: location = CommonDataEnumTypes.RoboticLocation.RubyTile_B2_2; break;
                        case CommonDataEnumTypes.RubyChamber.C1: location = CommonDataEnumTypes.RoboticLocation.RubyTile_C1_2; break;
                        case CommonDataEnumTypes.RubyChamber.C2: location = CommonDataEnumTypes.RoboticLocation.RubyTile_C2_2; break;
                        case CommonDataEnumTypes.RubyChamber.D1: location = CommonDataEnumTypes.RoboticLocation.RubyTile_D1_2; break;
                        case CommonDataEnumTypes.RubyChamber.D2: location = CommonDataEnumTypes.RoboticLocation.RubyTile_D2_2; break;
                        case CommonDataEnumTypes.RubyChamber.E1: location = CommonDataEnumTypes.RoboticLocation.RubyTile_E1_2; break;
                        case CommonDataEnumTypes.RubyChamber.E2: location = CommonDataEnumTypes.RoboticLocation.RubyTile_E2_2; break;
                        case CommonDataEnumTypes.RubyChamber.F1: location = CommonDataEnumTypes.RoboticLocation.RubyTile_F1_2; break;
                        case CommonDataEnumTypes.RubyChamber.F2: location = CommonDataEnumTypes.RoboticLocation.RubyTile_F2_2; break;
                        case CommonDataEnumTypes.RubyChamber.G1: location = CommonDataEnumTypes.RoboticLocation.RubyTile_G1_2; break;
                        case CommonDataEnumTypes.RubyChamber.G2: location = CommonDataEnumTypes.RoboticLocation.RubyTile_G2_2; break;
                        case CommonDataEnumTypes.RubyChamber.H1: location = CommonDataEnumTypes.RoboticLocation.RubyTile_H1_2; break;
                        case CommonDataEnumTypes.RubyChamber.H2: location = CommonDataEnumTypes.RoboticLocation.RubyTile_H2_2; break;
                    }
                    break;
                case CommonDataEnumTypes.RubyTileImage.i3:
                    switch (tile)
                    {
                        case CommonDataEnumTypes.RubyChamber.A1: location = CommonDataEnumTypes.RoboticLocation.RubyTile_A1_3; break;
                        case CommonDataEnumTypes.RubyChamber.A2: location = CommonDataEnumTypes.RoboticLocation.RubyTile_A2_3; break;
                        case CommonDataEnumTypes.RubyChamber.B1: location = CommonDataEnumTypes.RoboticLocation.RubyTile_B1_3; break;
                        case CommonDataEnumTypes.RubyChamber.B2: location = CommonDataEnumTypes.RoboticLocation.RubyTile_B2_3; break;
                        case CommonDataEnumTypes.RubyChamber.C1: location = CommonDataEnumTypes.RoboticLocation.RubyTile_C1_3; break;
                        case CommonDataEnumTypes.RubyChamber.C2: location = CommonDataEnumTypes.RoboticLocation.RubyTile_C2_3; break;
                        case CommonDataEnumTypes.RubyChamber.D1: location = CommonDataEnumTypes.RoboticLocation.RubyTile_D1_3; break;
                        case CommonDataEnumTypes.RubyChamber.D2: location = CommonDataEnumTypes.RoboticLocation.RubyTile_D2_3; break;
                        case CommonDataEnumTypes.RubyChamber.E1: location = CommonDataEnumTypes.RoboticLocation.RubyTile_E1_3; break;
                        case CommonDataEnumTypes.RubyChamber.E2: location = CommonDataEnumTypes.RoboticLocation.RubyTile_E2_3; break;
                        case CommonDataEnumTypes.RubyChamber.F1: location = CommonDataEnumTypes.RoboticLocation.RubyTile_F1_3; break;
                        case CommonDataEnumTypes.RubyChamber.F2: location = CommonDataEnumTypes.RoboticLocation.RubyTile_F2_3; break;
                        case CommonDataEnumTypes.RubyChamber.G1: location = CommonDataEnumTypes.RoboticLocation.RubyTile_G1_3; break;
                        case CommonDataEnumTypes.RubyChamber.G2: location = CommonDataEnumTypes.RoboticLocation.RubyTile_G2_3; break;
                        case CommonDataEnumTypes.RubyChamber.H1: location = CommonDataEnumTypes.RoboticLocation.RubyTile_H1_3; break;
                        case CommonDataEnumTypes.RubyChamber.H2: location = CommonDataEnumTypes.RoboticLocation.RubyTile_H2_3; break;
                    }
                    break;
            }

            return _clientRobot.GrabAndMoveChipToTile(From, location, zOffset);
        }

        /// <summary>
        /// Move a S4NiO chip tile to the camera. RoboticLocation declares no S4NiO tile position,
        /// so there is no target to send to the robot and the request is refused.
        /// </summary>
        public RoboticCmdPoco MoveS4NiOTileToCamera(
            CommonDataEnumTypes.RoboticLocation From,
            CommonDataEnumTypes.S4NiOChamber tile,
            CommonDataEnumTypes.S4NiOTileImage image,
            float zOffset = 0)
        {
            throw new NotSupportedException($"No robotic location is declared for S4NiO tile {tile} image {image}.");
        }

        /// <summary>
        /// Move held chip to zOffset position
        /// </summary>
        /// <param name="zOffset"></param>
        /// <param name="Mode"></param>
        /// <returns></returns>
        public RoboticCmdPoco MoveGrabbedChipToZOffset(float zOffset, CommonDataEnumTypes.CallingMode Mode)
        {
            return _clientRobot.MoveGrabbedChipToZOffset(zOffset, Mode);
        }

        /// <summary>
        /// Move held chip to location (essentially to put it back on the worktable after a focus sequence)
        /// </summary>
        /// <param name="To"></param>
        /// <returns></returns>
        public RoboticCmdPoco MoveChipBackToWA(CommonDataEnumTypes.RoboticLocation To)
        {
            // The movement set is fixed to ScanChip for putting the held chip back on the
            // worktable.
            return _clientRobot.MoveHeldChip(To, CommonDataEnumTypes.MovementSet.ScanChip);
        }

        public RobotSensorStatesPoco GetRobotSensors()
        {
            return _clientRobot.GetRobotSensors();
        }

        #endregion robot

        #region pressure

        /// <summary>
        /// Returns properties of pressure module
        /// </summary>
        public PressurePoco PressureProperties => _clientPressure.GetProperties();

        /// <summary>
        /// Initialise all the output of the Pressures Board
        /// </summary>
        public void PressureInitialize()
        {
            _clientPressure.Initialize();
        }

        /// <summary>
        /// Read pressure regulation tank state
        /// </summary>
        /// <returns></returns>
        public bool GetRegulationTankState()
        {
            return _clientPressure.GetRegulationTankState();
        }

        /// <summary>
        /// Set Regulation Tank
        /// </summary>
        /// <returns></returns>
        public void SetRegulationTank(bool activate, ushort pressure)
        {
            _clientPressure.SetRegulationTank(activate, pressure);
        }

        /// <summary>
        /// Read pressure regulation thermocycler state
        /// </summary>
        /// <param name="thermo"></param>
        /// <returns></returns>
        public bool GetRegulationThermocyclerState(CommonDataEnumTypes.ThermoID thermo)
        {
            return _clientPressure.GetRegulationThermocyclerState(thermo);
        }

        /// <summary>
        /// Set Regulation Thermocycler
        /// </summary>
        /// <param name="activation"></param>
        /// <param name="pressure"></param>
        /// <param name="slope"></param>
        /// <param name="thermo"></param>
        /// <returns></returns>
        public void SetRegulationThermocycler(CommonDataEnumTypes.ThermoID thermo, bool activation, ushort pressure, float slope)
        {
            _clientPressure.SetRegulationThermocycler(thermo, activation, pressure, slope);
        }

        /// <summary>
        /// Stop Regulation Thermocycler
        /// </summary>
        /// <param name="thermo"></param>
        /// <returns></returns>
        public void StopRegulationThermocycler(CommonDataEnumTypes.ThermoID thermo)
        {
            _clientPressure.StopRegulationThermocycler(thermo);
        }

        //Get ExtraPressure and Pres regulator tank
        public void GetPressures()
        {
            _clientPressure.GetPressures();
        }

        /// <summary>
        /// Read tank pressure
        /// </summary>
        /// <returns></returns>
        public float ReadPressureTank()
        {
            return _clientPressure.ReadPressureTank();
        }

        /// <summary>
        /// Read the pressure delta between the lid and the heatsink
        /// </summary>
        /// <param name="thermo"></param>
        /// <returns></returns>
        public float ReadPressureThermocycler(CommonDataEnumTypes.ThermoID thermo)
        {
            return _clientPressure.ReadPressureThermocycler(thermo);
        }

        /// <summary>
        /// Read the regulator setpoint for a thermocycler in mbar
        /// </summary>
        /// <param name="thermo"></param>
        /// <returns></returns>
        public uint ReadPressureSetpoint(CommonDataEnumTypes.ThermoID thermo)
        {
            return _clientPressure.ReadPressureSetpoint(thermo);
        }

        /// <summary>
        /// Lid lock/unlock of a thermocycler
        /// </summary>
        /// <param name="thermo"></param>
        /// <param name="lck"></param>
        /// <param name="callingMode"></param>
        /// <returns></returns>
        public RoboticCmdPoco ThermocyclerLidLock(CommonDataEnumTypes.ThermoID thermo, bool lck, CommonDataEnumTypes.CallingMode callingMode)
        {
            return _clientPressure.ThermocyclerLidLock(thermo, lck, callingMode);
        }

        /// <summary>
        /// Return the duration of the lock/unlock pressure sequence
        /// </summary>
        /// <param name="thermo"></param>
        public int GetLidLockDuration(CommonDataEnumTypes.ThermoID thermo)
        {
            return _clientPressure.GetLidLockDuration(thermo);
        }

        /// <summary>
        /// Read thermocycler electrovalve state
        /// </summary>
        /// <param name="thermo"></param>
        /// <returns></returns>
        public bool? GetElectrovalveThermocycler(CommonDataEnumTypes.ThermoID thermo)
        {
            return _clientPressure.GetElectrovalveThermocycler(thermo);
        }

        /// <summary>
        /// Return the current pressure valve configuration for a given thermo
        /// </summary>
        /// <param name="thermo"></param>
        /// <returns></returns>
        public PressureValvesPoco GetPressureValveConfiguration(CommonDataEnumTypes.ThermoID thermo)
        {
            return _clientPressure.GetPressureValveConfiguration(thermo);
        }

        /// <summary>
        /// Copy the pressure valve configuration of a given thermo from the parameters to the board
        /// </summary>
        /// <param name="thermo"></param>
        public void CopyPressureValveConfigurationToBoard(CommonDataEnumTypes.ThermoID thermo)
        {
            _clientPressure.CopyPressureValveConfigurationToBoard(thermo);
        }

        /// <summary>
        /// Copy the pressure valve configuration of a given thermo from the board to the parameters
        /// </summary>
        /// <param name="thermo"></param>
        public void CopyPressureValveConfigurationToParameters(CommonDataEnumTypes.ThermoID thermo)
        {
            _clientPressure.CopyPressureValveConfigurationToParameters(thermo);
        }

        /// <summary>
        /// Check if the command is finished
        /// </summary>
        /// <param name="roboticCmd"></param>
        /// <returns></returns>
        public RoboticCmdPoco CheckPressureCmdStatus(RoboticCmdPoco roboticCmd)
        {
            return _clientPressure.CheckPressureCmdStatus(roboticCmd);
        }

        /// <summary>
        /// Is tank pressure in regulation
        /// </summary>
        /// <returns></returns>
        public bool IsTankInPressureRegulation()
        {
            return _clientPressure.IsTankInPressureRegulation();
        }

        /// <summary>
        /// Is tank pressure regulated
        /// </summary>
        /// <returns></returns>
        public bool IsTankInPressureRegulationRegulated()
        {
            return _clientPressure.IsTankInPressureRegulationRegulated();
        }

        /// <summary>
        /// Is the thermocycler pressure in regulation
        /// </summary>
        /// <param name="thermo"></param>
        /// <returns></returns>
        public bool IsThermoPressureInRegulation(CommonDataEnumTypes.ThermoID thermo)
        {
            return _clientPressure.IsThermoInRegulation(thermo);
        }

        /// <summary>
        /// Is the thermocycler pressure regulated
        /// </summary>
        /// <param name="thermo"></param>
        /// <returns></returns>
        public bool IsThermoPressureInRegulationRegulated(CommonDataEnumTypes.ThermoID thermo)
        {
            return _clientPressure.IsThermoInRegulationRegulated(thermo);
        }

        // Read Thermocycler Pressure Error
        public bool ReadThermoPressureError(CommonDataEnumTypes.ThermoID thermo)
        {
            return _clientPressure.ReadThermoPressureError(thermo);
        }

        /// <summary>
        /// Activate general fan of the instrument.
        /// </summary>
        /// <param name="activation"></param>
        /// <returns></returns>
        public void SetGeneralFanActivation(bool activation)
        {
            _clientPressure.SetGeneralFanActivation(activation);
        }

        /// <summary>
        /// Get in and out temperature from Py540 : Press
        /// </summary>
        public void GetInOutTemperatures()
        {
            _clientPressure.GetInOutTemperatures();
        }

        /// <summary>
        /// Read temperature out of the capot
        /// </summary>
        /// <returns></returns>
        public float ReadInternalTemperature()
        {
            return _clientPressure.ReadInternalTemperature();
        }

        #endregion pressure

        #region thermocycler

        /// <summary>
        /// Returns the properties for a defined thermocycler
        /// </summary>
        /// <param name="thermo"></param>
        /// <returns></returns>
        public ThermoPoco ThermocyclerProperties(CommonDataEnumTypes.ThermoID thermo)
        {
            return _clientThermo.GetProperties(thermo);
        }

        public void ThermocyclerInitialize(CommonDataEnumTypes.ThermoID thermo)
        {
            _clientThermo.Initialize(thermo);
        }

        public string GetThermocyclerVersion(CommonDataEnumTypes.ThermoID thermo)
        {
            return _clientThermo.GetVersion(thermo);
        }

        /// <summary>
        /// The refreshed states come back through ThermocyclerChanged rather than as a return
        /// value.
        /// </summary>
        public void UpdateStatesThermo()
        {
            _clientThermo.UpdateStatesThermo();
        }

        /// <summary>
        /// Gets the PID parameters for a specified PID.
        /// </summary>
        /// <param name="thermo"></param>
        /// <param name="pid"></param>
        /// <returns></returns>
        public PIDPoco GetPIDStatus(CommonDataEnumTypes.ThermoID thermo, char pid)
        {
            return _clientThermo.GetPIDStatus(thermo, pid);
        }

        /// <summary>
        /// Sets the temperature for a specified PID.
        /// </summary>
        public void SetTemperature(CommonDataEnumTypes.ThermoID thermo, char pid, float temperature)
        {
            _clientThermo.SetTemperature(thermo, pid, temperature);
        }

        /// <summary>
        /// Activates/Deactivates regulation for a specified PID.
        /// </summary>
        public void SetPIDRegulation(CommonDataEnumTypes.ThermoID thermo, char pid, bool activation)
        {
            _clientThermo.SetPIDRegulation(thermo, pid, activation);
        }

        /// <summary>
        /// Activate / deactivate fan
        /// </summary>
        /// <param name="thermo"></param>
        /// <param name="activate"></param>
        public void ActivateFan(CommonDataEnumTypes.ThermoID thermo, bool activate)
        {
            _clientThermo.ActivateFan(thermo, activate);
        }

        /// <summary>
        /// Returns the state of the PWM for the fan.
        /// </summary>
        public CommonDataEnumTypes.FanStatus GetFanStatus(CommonDataEnumTypes.ThermoID thermo)
        {
            return _clientThermo.GetFanStatus(thermo);
        }

        /// <summary>
        /// Read the temperature computed by the TCIO for the heatsink attached to a specific thermocycler
        /// </summary>
        /// <param name="thermo"></param>
        /// <returns></returns>
        public float GetThermocyclerHeatsinkTemperature(CommonDataEnumTypes.ThermoID thermo)
        {
            return _clientThermo.GetHeatsinkTemperature(thermo);
        }

        /// <summary>
        /// Check if the command is finished
        /// </summary>
        /// <param name="roboticCmd"></param>
        /// <returns></returns>
        public RoboticCmdPoco CheckThermoCmdStatus(RoboticCmdPoco roboticCmd, CommonDataEnumTypes.ThermoID thermo)
        {
            return _clientThermo.CheckThermoCmdStatus(roboticCmd, thermo);
        }

        /// <summary>
        /// Given a thermocycler, get lid lock status
        /// </summary>
        /// <param name="thermo"></param>
        /// <returns></returns>
        public LidLockUnlockPoco GetLidLockStatuses(CommonDataEnumTypes.ThermoID thermo)
        {
            return _clientThermo.GetLidLockStatuses(thermo);
        }

        /// <summary>
        /// Get temperature offsets for a given thermocycler
        /// </summary>
        /// <param name="thermo"></param>
        /// <returns></returns>
        public OffsetTCPoco GetOffsetsTemperature(CommonDataEnumTypes.ThermoID thermo)
        {
            return _clientThermo.GetOffsetsTemperature(thermo);
        }

        /// <summary>
        /// Set default temperature offsets
        /// </summary>
        /// <param name="thermo"></param>
        public void ResetOffsetsTemperature(CommonDataEnumTypes.ThermoID thermo)
        {
            _clientThermo.ResetOffsetsTemperature(thermo);
        }

        /// <summary>
        /// Save in the register temperature offsets for a given thermocycler
        /// </summary>
        /// <param name="thermo"></param>
        /// <param name="offsets"></param>
        public void SaveOffsetsTemperature(CommonDataEnumTypes.ThermoID thermo, OffsetTCPoco offsets)
        {
            _clientThermo.SaveOffsetsTemperature(thermo, offsets);
        }

        public void ImportOffsetsTemperature(CommonDataEnumTypes.ThermoID thermoID, string filename)
        {
            // File names are wrapped in StringPoco because the remote calls take message objects
            // rather than bare strings.
            _clientThermo.ImportOffsetsTemperature(thermoID, new StringPoco() { myString = filename });
        }

        public void ExportOffsetsTemperature(CommonDataEnumTypes.ThermoID thermoID, OffsetTCPoco offsets, string filename)
        {
            _clientThermo.ExportOffsetsTemperature(thermoID, offsets, new StringPoco() { myString = filename });
        }

        #endregion thermocycler

        #region imf

        /// <summary>
        /// Sets the area color.
        /// </summary>
        public void SetColor(CommonDataEnumTypes.ImfArea areaID, ColorPoco color)
        {
            _clientImf.SetColor(areaID, color);
        }

        /// <summary>
        /// Makes an IMF area blink between 2 colors.
        /// </summary>
        public void SetBlink(CommonDataEnumTypes.ImfArea areaID, ColorPoco color1, ColorPoco color2, ushort delay1, ushort delay2)
        {
            _clientImf.SetBlink(areaID, color1, color2, delay1, delay2);
        }

        /// <summary>
        /// Turns an IMF area off.
        /// </summary>
        public void TurnOffArea(CommonDataEnumTypes.ImfArea areaID)
        {
            _clientImf.TurnOffArea(areaID);
        }

        /// <summary>
        /// Turns the IMF off.
        /// </summary>
        public void TurnOffIMF()
        {
            _clientImf.TurnOffIMF();
        }

        #endregion imf

        #region LedsBlock

        /// <summary>
        /// Get the LEDs warm-up state.
        /// </summary>
        /// <return>byte 0 if all the LEDs are correctly preheated. 1 if they are currently heating.</return>
        public bool GetWarmupState()
        {
            return _clientLedsBlock.GetWarmupState();
        }

        /// <summary>
        /// Read the temperature of all LEDs of the block
        /// </summary>
        /// <returns></returns>
        public LedsTempPoco ReadLedsTemperatures()
        {
            return _clientLedsBlock.ReadLedsTemperatures();
        }

        /// <summary>
        /// Activate or deactivate the regulation for the LEDs heating
        /// </summary>
        /// <param name="regulated"></param>
        public void SetLedsTemperatureRegulation(bool regulated)
        {
            _clientLedsBlock.SetLedsTemperatureRegulation(regulated);
        }

        /// <summary>
        /// Returns all the features of LEDs.
        /// </summary>
        /// <return>ledsFeatures</return>
        public LedsFeaturesPoco GetLedsFeatures()
        {
            return _clientLedsBlock.GetLedsFeatures();
        }

        /// <summary>
        /// Save current axis position in parameters
        /// </summary>
        /// <param name="ledID"></param>
        public void SaveCurrentLedAxisPositionInParameters(CommonDataEnumTypes.FlashLedsID ledID)
        {
            _clientLedsBlock.SaveCurrentLedPositionInParameters(ledID);
        }

        /// <summary>
        /// Save current chosen current intensity of selected led in parameters
        /// </summary>
        /// <param name="ledID"></param>
        /// <param name="current"></param>
        public void SaveLEDCurrentInParameters(CommonDataEnumTypes.FlashLedsID ledID, int current)
        {
            _clientLedsBlock.SaveLEDCurrentInParameters(ledID, current);
        }

        /// <summary>
        /// Get position parameter of selected led
        /// </summary>
        /// <param name="LedID"></param>
        /// <returns></returns>
        public float GetLedPositionParameter(CommonDataEnumTypes.FlashLedsID LedID)
        {
            return _clientLedsBlock.GetLedPositionParameter(LedID);
        }

        /// <summary>
        /// Get gain parameter of selected led
        /// </summary>
        /// <param name="LedID"></param>
        /// <returns></returns>
        public int GetLedGainParameter(CommonDataEnumTypes.FlashLedsID LedID)
        {
            return _clientLedsBlock.GetLedGainParameter(LedID);
        }

        /// <summary>
        /// Get exposure parameter of selected led
        /// </summary>
        /// <param name="LedID"></param>
        /// <returns></returns>
        public double GetLedExposureParameter(CommonDataEnumTypes.FlashLedsID LedID)
        {
            return _clientLedsBlock.GetLedExposureParameter(LedID);
        }

        /// <summary>
        /// Get White Led Gain Parameter
        /// </summary>
        /// <returns></returns>
        public int GetWhiteLedGainParameter()
        {
            return _clientLedsBlock.GetWhiteLedGainParameter();
        }

        /// <summary>
        /// Get White Led Exposure Parameter
        /// </summary>
        /// <returns></returns>
        public double GetWhiteLedExposureParameter()
        {
            return _clientLedsBlock.GetWhiteLedExposureParameter();
        }

        /// <summary>
        /// Move selected led onto camera with auto focus
        /// </summary>
        public RoboticCmdPoco MoveLedOnCamera(CommonDataEnumTypes.FlashLedsID LedID, CommonDataEnumTypes.CallingMode Mode)
        {
            // The third argument is always false from this service tool.
            return _clientLedsBlock.MoveLedOnCamera(LedID, Mode, false);
        }

        /// <summary>
        /// turn on/ off white LED
        /// </summary>
        public void ActivateDeactivateWhiteLed(bool on)
        {
            _clientLedsBlock.ActivateDeactivateWhiteLed(on);
        }

        #endregion LedsBlock

        #region optical

        /// <summary>
        /// Returns the properties of the camera
        /// </summary>
        public OpticalPoco OpticalProperties => _clientOptical.GetProperties();

        public void OpticalModuleInitialize()
        {
            _clientOptical.OpticalModuleInitialize();
        }

        /// <summary>
        /// Launch the acquisition of a photo.
        /// </summary>
        /// <param name="currentInLed"></param>
        /// <param name="selectedLed"></param>
        public void TakePhoto(int currentInLed, int selectedLed)
        {
            _clientOptical.TakePhoto(currentInLed, selectedLed);
        }

        /// <summary>
        /// Launch the stop of the video stream.
        /// </summary>
        public void StopVideoStream()
        {
            _clientOptical.StopVideoStream();
        }

        /// <summary>
        /// Launch the video stream.
        /// </summary>
        public void StartVideoStream(int currentInLed, int? selectedLed = null)
        {
            // A null LED selection is sent as -1, since the remote call takes a plain int.
            _clientOptical.StartVideoStream(currentInLed, selectedLed ?? -1);
        }

        /// <summary>
        /// Check if the command is finished
        /// </summary>
        /// <param name="roboticCmd"></param>
        /// <returns></returns>
        public RoboticCmdPoco CheckOpticalCmdStatus(RoboticCmdPoco roboticCmd)
        {
            return _clientOptical.CheckOpticalCmdStatus(roboticCmd);
        }


        /// <summary>
        /// Returns the parameters of the current Optical Module
        /// </summary>
        public CameraParametersPoco CameraParameters => _clientOptical.GetParameters();

        /// <summary>
        /// Update Optical Module with new parameters
        /// </summary>
        /// <param name="cameraParameters"></param>
        public void SendParameters(CameraParametersPoco cameraParameters)
        {
            _clientOptical.SendParameters(cameraParameters);
        }

        public void SaveRatioImage(float ratio)
        {
            _clientOptical.SaveRatioImage(ratio);
        }

        public RatioImagePoco GetRatioImageParameter()
        {
            return _clientOptical.GetRatioImageParameter();
        }

        public RatioImagePoco GetCalculatedRatioInfo()
        {
            return _clientOptical.GetCalculatedRatioInfo();
        }

        public double GetLedPowerMeasure(CommonDataEnumTypes.FlashLedsID LedId)
        {
            return _clientOptical.GetLedPowerMeasure(LedId);
        }

        /// <summary>
        /// export optical parameters : optic and leds
        /// </summary>
        /// <param name="filename"></param>
        public void ExportOpticalParameters(string filename)
        {
            _clientOptical.ExportOpticalParameters(new StringPoco() { myString = filename });
        }

        /// <summary>
        /// import optical parameters : optic and leds
        /// </summary>
        /// <param name="filename"></param>
        public void ImportOpticalParameters(string filename)
        {
            _clientOptical.ImportOpticalParameters(new StringPoco() { myString = filename });
        }
        #endregion optical

        #region losees

        /// <summary>
        /// Gives the properties of the loading module.
        /// </summary>
        public LoadingPoco LoadingModuleProperties => _clientLoadingModule.GetProperties();

        /// <summary>
        /// Run the loading module initialisation.
        /// </summary>
        public void LoadingModuleInitialize()
        {
            _clientLoadingModule.LoadingModuleInitialize();
        }

        /// <summary>
        /// Request the loading module to take a NCT in the insertion area and to move it in the chamber.
        /// </summary>
        /// <param name="slot"></param>
        /// <param name="mode"></param>
        /// <param name="checkNctInserted"></param>
        /// <param name="throwException"></param>
        /// <returns></returns>
        public RoboticCmdPoco MoveNctFromInsertToLoader(CommonDataEnumTypes.LoaderLocation slot, CommonDataEnumTypes.CallingMode mode, bool checkNctInserted, bool throwException)
        {
            return _clientLoadingModule.MoveNctFromInsertToLoader(slot, mode, checkNctInserted, throwException);
        }

        /// <summary>
        /// Request the loading module to take a NCT in a slot of the chamber and to move it to the outside.
        /// </summary>
        /// <param name="slot"></param>
        /// <param name="mode"></param>
        /// <param name="throwException"></param>
        /// <returns></returns>
        public RoboticCmdPoco MoveNctFromLoaderToOutside(CommonDataEnumTypes.LoaderLocation slot, CommonDataEnumTypes.CallingMode mode, bool throwException)
        {
            return _clientLoadingModule.MoveNctFromLoaderToOutside(slot, mode, throwException);
        }

        /// <summary>
        /// Request the loading module to take a NCT from the worktable and to insert it in a slot of the chamber.
        /// </summary>
        /// <param name="slot"></param>
        /// <param name="mode"></param>
        /// <param name="throwException"></param>
        /// <returns></returns>
        public RoboticCmdPoco MoveNctFromWaToSlot(CommonDataEnumTypes.LoaderLocation slot, CommonDataEnumTypes.CallingMode mode, bool throwException)
        {
            return _clientLoadingModule.MoveNctFromWaToSlot(slot, mode, throwException);
        }

        /// <summary>
        /// Request the loading module to take a NCT in a slot of the chamber and to move it to the worktable.
        /// </summary>
        /// <param name="slot"></param>
        /// <param name="mode"></param>
        /// <param name="throwException"></param>
        /// <returns></returns>
        public RoboticCmdPoco MoveNctFromSlotToWa(CommonDataEnumTypes.LoaderLocation slot, CommonDataEnumTypes.CallingMode mode, bool throwException)
        {
            return _clientLoadingModule.MoveNctFromSlotToWa(slot, mode, throwException);
        }

        /// <summary>
        /// Request the loading module to take NCT from the insert area and put it outside the machine
        /// </summary>
        /// <param name="slot"></param>
        /// <param name="mode"></param>
        /// <param name="throwException"></param>
        /// <returns></returns>
        public RoboticCmdPoco MoveNctFromInsertToOutside(CommonDataEnumTypes.LoaderLocation slot, CommonDataEnumTypes.CallingMode mode, bool throwException)
        {
            return _clientLoadingModule.MoveNctFromInsertToOutside(slot, mode, throwException);
        }

        /// <summary>
        /// Return current positions of axes of the loading module
        /// </summary>
        /// <returns></returns>
        public LoadingPositionsPoco GetLoadingPositions()
        {
            return _clientLoadingModule.GetLoadingPositions();
        }

        /// <summary>
        /// Return state of all sensors of loading module
        /// </summary>
        /// <returns></returns>
        public LoadingSensorStatesPoco GetLoadingSensors()
        {
            return _clientLoadingModule.GetLoadingSensors();
        }

        /// <summary>
        /// Launch barcode reading
        /// </summary>
        public LoadingBarcodesPoco ReadBarcodes()
        {
            return _clientLoadingModule.ReadBarcodes();
        }

        /// <summary>
        /// Setup barcode readers
        /// </summary>
        public void SetupBCReaders()
        {
            _clientLoadingModule.SetupBCReaders();
        }

        /// <summary>
        /// Save current position of the Lift in the chosen location
        /// </summary>
        /// <param name="location"></param>
        public void LoadingSaveLiftLocationInParameters(CommonDataEnumTypes.LiftLocation location)
        {
            _clientLoadingModule.LoadingSaveLiftLocationInParameters(location);
        }

        /// <summary>
        /// Save current position of the Fork in the chosen location
        /// </summary>
        /// <param name="location"></param>
        public void LoadingSaveForkLocationInParameters(CommonDataEnumTypes.ForkLocation location)
        {
            _clientLoadingModule.LoadingSaveForkLocationInParameters(location);
        }

        /// <summary>
        /// Save current position of the Basket in the chosen location
        /// </summary>
        /// <param name="location"></param>
        public void LoadingSaveBasketLocationInParameters(CommonDataEnumTypes.BasketLocation location)
        {
            _clientLoadingModule.LoadingSaveBasketLocationInParameters(location);
        }

        /// <summary>
        /// Check if the command is finished
        /// </summary>
        /// <param name="roboticCmd"></param>
        /// <returns></returns>
        public RoboticCmdPoco CheckLoadingCmdStatus(RoboticCmdPoco roboticCmd)
        {
            return _clientLoadingModule.CheckLoadingCmdStatus(roboticCmd);
        }

        public void ExportLoadingParameters(string filename)
        {
            _clientLoadingModule.ExportLoadingParameters(new StringPoco() { myString = filename });
        }

        public void ImportLoadingParameters(string filename)
        {
            _clientLoadingModule.ImportLoadingParameters(new StringPoco() { myString = filename });
        }

        #endregion losees

        #region features

        public FeaturePoco GetFeature(CommonDataEnumTypes.Features feature)
        {
            return _clientFeatures.GetFeature(feature);
        }

        public List<FeaturePoco> GetAllFeatures()
        {
            return _clientFeatures.GetAllFeatures();
        }

        public List<FeaturePoco> GetFeatures(CommonDataEnumTypes.FeatureStatus status)
        {
            return _clientFeatures.GetFeatures(status);
        }

        /// <summary>
        /// Put the feature status in OK if the fault has been handled.
        /// </summary>
        /// <param name="feature"></param>
        public void AcknowledgeFeatureInFault(CommonDataEnumTypes.Features feature)
        {
            _clientFeatures.AcknowledgeFeatureInFault(feature);
        }

        #endregion

        #region POWER METER

        /// <summary>
        /// Launch the connection of the power meter
        /// </summary>
        public void ConnectPowerMeter()
        {
            _clientPowerMeter.ConnectPowerMeter();
        }

        /// <summary>
        /// Launch the disconnection of the power meter
        /// </summary>
        public void DisconnectPowerMeter()
        {
            _clientPowerMeter.DisconnectPowerMeter();
        }

        /// <summary>
        /// Check if the power meter is connected
        /// </summary>
        /// <returns></returns>
        public bool IsPowerMeterConnected()
        {
            return _clientPowerMeter.IsConnected();
        }

        /// <summary>
        /// Set the wave length
        /// </summary>
        public void SetWaveLength(double waveLength)
        {
            _clientPowerMeter.SetWaveLength(waveLength);
        }

        /// <summary>
        /// Measure the power of light mesured by the powerMeter
        /// </summary>
        /// <returns></returns>
        public double ReadPower()
        {
            return _clientPowerMeter.ReadPower();
        }

        #endregion

        #region LED AUTO_ADJUST

        /// <summary>
        /// Launch the auto adjust led position sequence.
        /// </summary>
        /// <param name="led"></param>
        /// <returns></returns>
        public RoboticCmdPoco StartAutoAdjustLedPositions(CommonDataEnumTypes.FlashLedsID led)
        {
            return _clientOptical.LaunchAutoAdjustLedPosition(led);
        }

        /// <summary>
        /// Provides new auto adjusted led position, window window center in X.
        /// </summary>
        /// <param name="led"></param>
        /// <returns></returns>
        public float? GetAutoAdjustedLedPosition(CommonDataEnumTypes.FlashLedsID led)
        {
            return _clientOptical.GetAutoAdjustedLedPosition(led);
        }

        /// <summary>
        /// Stop the the led position adjusting sequence.
        /// </summary>
        public void StopAutoAdjustLedPositionSequence()
        {
            _clientOptical.StopAutoAdjustLedPositionSequence();
        }

        /// <summary>
        /// Launch the auto adjust led current sequence.
        /// </summary>
        /// <param name="led"></param>
        public RoboticCmdPoco StartAutoAdjustLedCurrents(CommonDataEnumTypes.FlashLedsID led)
        {
            return _clientOptical.LaunchAutoAdjustLedCurrent(led);
        }

        /// <summary>
        /// Stop the adjust led current sequence
        /// </summary>
        public void StopAutoAdjustLedCurrentSequence()
        {
            _clientOptical.StopAutoAdjustLedCurrentSequence();
        }

        #endregion

        #region GLOBAL INSTRUMENT ZFOCUS

        /// <summary>
        /// Launch the test zFocus sequence.
        /// </summary>
        /// <param name="currentLed"></param>
        /// <param name="selectedLed"></param>
        public RoboticCmdPoco LaunchTestZFocus(int currentLed, int selectedLed)
        {
            return _clientGlobalInstrument.LaunchTestZFocus(currentLed, selectedLed);
        }

        /// <summary>
        /// Stop zFocus Sequence
        /// </summary>
        public void StopFocusSequence()
        {
            _clientGlobalInstrument.StopFocusSequence();
        }

        /// <summary>
        /// Launch the adjust zFocus sequence.
        /// </summary>
        public RoboticCmdPoco LaunchAdjustZFocus()
        {
            return _clientGlobalInstrument.LaunchAdjustZFocus();
        }

        public RoboticCmdPoco LaunchRatioMeasurement()
        {
            return _clientGlobalInstrument.LaunchRatioMeasurement();
        }

        #endregion

        #endregion public methods

        #region private methods

        /// <summary>
        /// Receive log from GRPC Service and send them to UI with message box
        /// </summary>
        private void LogHandlerOnLogsReceived(LogHandlerPoco logHandler)
        {
            // Each trace message is prefixed with a newline, so the appended block always starts
            // on a new line of ServerMessage; an empty trace list appends nothing.
            var tracerConcatenate = string.Empty;
            foreach (var traceData in logHandler.TraceDataCommunication)
                tracerConcatenate += Environment.NewLine + traceData.Message;
            // ServerMessage only grows here; nothing in this class ever trims it.
            _communicationModel.ServerMessage += tracerConcatenate;
        }

        private void TracerOnTracesSent(TraceDataCommunication[] traceDataCommunications)
        {
            // Traces raised before the connection is up, or while it is disconnecting, are dropped
            // rather than queued, so anything logged during startup or shutdown never reaches the
            // service.
            if (_connectionState != ConnectionState.Connected) return; // Don't send until server/client is connected

            var suppressedMessages = new List<TraceDataCommunication>();

            // Despite its name, suppressedMessages holds the traces that are kept and sent, not
            // the ones filtered away.
            foreach (var communication in traceDataCommunications)
            {
                // Messages from the gRPC runtime itself are filtered out; sending them over gRPC
                // would produce further gRPC traces and could feed back into this handler without
                // end.
                if (!communication.Message.Contains("Grpc.Core."))
                    suppressedMessages.Add(communication);
            }

            traceDataCommunications = suppressedMessages.ToArray();

            var logHandlerPoco = new LogHandlerPoco()
            {
                TraceDataCommunication = traceDataCommunications
            };

            _clientLogHandler.SendLogs(logHandlerPoco);
        }


        private void OnConnectionStateChanged(ConnectionState connectionState)
        {
            _connectionState = connectionState;

            // The timer is stopped on every state change and restarted only when connected, so
            // periodic UI polling never runs against a disconnected or disconnecting proxy, and a
            // repeated Connected event does not leave two ticks running.
            GlobalTimer.Stop();
            if (connectionState == ConnectionState.Connected)
            {
                GlobalTimer.Start();
            }

            // The Windows service status is queried fresh on each event rather than cached,
            // because a connection loss may come from the service stopping or from a network
            // break, and the UI needs to tell them apart.
            var serviceControllerStatus = MachineManager.GetQX700ControllerStatus();
            MainServiceStatusChanged?.Invoke(serviceControllerStatus);
            // Subscribers receive true only for Connected; Connecting and Disconnecting both
            // report false.
            ConnectionChanged?.Invoke(connectionState == ConnectionState.Connected);

            Trace.TraceInformation($"Service status {serviceControllerStatus} on {connectionState} event");
        }

        private void RobotOnChanged(RobotPoco robotPoco)
        {
            RobotChanged?.Invoke(robotPoco);
        }

        private void PressureOnChanged(PressurePoco pressurePoco)
        {
            PressureChanged?.Invoke(pressurePoco);
        }

        private void ThermocyclerOnChanged(ThermoPoco thermoPoco)
        {
            ThermocyclerChanged?.Invoke(thermoPoco);
        }

        private void OpticalOnChanged(OpticalPoco cameraPoco)
        {
            OpticalChanged?.Invoke(cameraPoco);
        }

        private void OnNewImageAvailable(ImagePoco img)
        {
            NewImage?.Invoke(img);
        }

        private void LoadingModuleOnChanged(LoadingPoco loadingPoco)
        {
            LoadingModuleChanged?.Invoke(loadingPoco);
        }

        private void OnDetectedBarcodes(LoadingBarcodesPoco obj)
        {
            DetectedBarcodes?.Invoke(obj);
        }

        private void GlobalInstrumentOnStateChanged(InstrumentPoco instrumentPoco)
        {
            InstrumentStateChanged?.Invoke(instrumentPoco);
        }

        private void GlobalInstrumentOnModeChanged(InstrumentPoco instrumentPoco)
        {
            InstrumentModeChanged?.Invoke(instrumentPoco);
        }

        private void GlobalInstrumentOnShutdownStateChanged(InstrumentPoco instrumentPoco)
        {
            ShutdownStateChanged?.Invoke(instrumentPoco);
        }

        private void GlobalInstrumentOnSerialNumberChanged(InstrumentPoco instrumentPoco)
        {
            SerialNumberChanged?.Invoke(instrumentPoco);
        }

        private void GlobalInstrumentOnThermocyclingStatusChanged(RoboticPoco roboticPoco)
        {
            RoboticChanged?.Invoke(roboticPoco);
        }

        private void ParametersSetOnChanged(CameraParametersPoco cameraParametersPoco)
        {
            ParametersSetChanged?.Invoke(cameraParametersPoco);
        }

        private void FeatureOnStatusChanged(FeaturePoco poco)
        {
            FeatureStatusChanged?.Invoke(poco);
        }

        private void GlobalInstrumentOnExceptionOccured(ExceptionPoco exceptionPoco)
        {
            // Service events arrive on a non-UI thread and a WPF window must be created on the
            // dispatcher thread; Invoke blocks the calling thread until the technician closes the
            // modal box.
            Application.Current.Dispatcher.Invoke(() =>
            {
                var newWindow = new CustomMessageBox(exceptionPoco.Title, exceptionPoco.Message, exceptionPoco.StackTrace, MessageButtons.Ok, MessageType.Error);
                newWindow.ShowDialog();
            });
        }

        private void GlobalInstrumentFlatFieldCalibrationProgress(FlatFieldCalibrationProgressPoco calibrationProgressPoco)
        {
            FlatFieldCalibrationProgress?.Invoke(calibrationProgressPoco);
        }

        private void GlobalInstrumentFlatFieldNewCorrection(FlatFieldNewCorrectionPoco newCorrectionPoco)
        {
            FlatFieldCalibrationNewCorrection?.Invoke(newCorrectionPoco);
        }

        private void GlobalInstrument_OnNewFocusPointCalculated(ZFocusPoco focusPoint)
        {
            NewFocusPointCalculated?.Invoke(focusPoint);
        }

        private void OnClientOpticalNewValueAutoAdjustLedPosition(AutoAdjustLedPositionPoco poco)
        {
            NewValueAutoAdjustLedPositions?.Invoke(poco);
        }

        private void OnClientOpticalNewValueAutoAdjustLedCurrent(AutoAdjustLedCurrentPoco poco)
        {
            NewValueAutoAdjustLedCurrents?.Invoke(poco);
        }

        private void OnWhiteLedSwitchOff()
        {
            WhiteLedSwitchOff?.Invoke();
        }

        private void OpticalOnExceptionOccured(ExceptionPoco exceptionPoco)
        {
            // The pop-up is shown and closed before OpticalExceptionOccured is raised, so
            // subscribers run only after the technician has dismissed the dialog.
            Application.Current.Dispatcher.Invoke(() =>
            {
                var newWindow = new CustomMessageBox(exceptionPoco.Title, exceptionPoco.Message, exceptionPoco.StackTrace, MessageButtons.Ok, MessageType.Error);
                newWindow.ShowDialog();
            });
            OpticalExceptionOccured?.Invoke(exceptionPoco);
        }

        private void OnCameraInfoVersionLoaded()
        {
            CameraInfoVersionLoaded?.Invoke();
        }

        /// <summary>
        /// A completed manufacturing action has updated the functions' statuses.
        /// </summary>
        private void OnManufacturingActionCompleted()
        {
            ManufacturingActionCompleted?.Invoke();
            ManufacturingStatusChanged?.Invoke();
        }

        #region MANUFACTURING 

        public void ExportPressureParameters(string filename)
        {
            _clientManufacturing.ExportManufacturingPressureParameters(new StringPoco { myString = filename });
        }

        public void ImportPressureParameters(string filename)
        {
            _clientManufacturing.ImportManufacturingPressureParameters(new StringPoco() { myString = filename });
        }

        public void ExportThermocyclerParameters(string filename, string tcID)
        {
            _clientManufacturing.ExportManufacturingThermocyclerParameters(new StringPoco { myString = filename }, new StringPoco { myString = tcID });
        }

        public void ImportThermocyclerParameters(string filename, string tcID)
        {
            _clientManufacturing.ImportManufacturingThermocyclerParameters(new StringPoco { myString = filename }, new StringPoco { myString = tcID });
        }

        public void ResetFunctionStatus(CommonData.Data.ManufacturingFunction function, CommonDataEnumTypes.RoboticModuleName module, CommonDataEnumTypes.SettingsMode settingsMode)
        {
            _clientManufacturing.ResetFunctionStatus(new ManufacturingFunctionStatusPoco { Function = function, Module = module, SettingsMode = settingsMode });
        }

        public List<ManufacturingFunctionStatusPoco> GetManufacturingFunctionsStatus()
        {
            return _clientManufacturing.GetManufacturingFunctionsStatus();
        }

        public void CheckFullPressureUpAndDown(ThermoListPoco selectedThermos)
        {
            _clientManufacturing.CheckFullPressureUpAndDown(selectedThermos);
        }

        public void CheckTankPressurization()
        {
            _clientManufacturing.CheckTankPressurization();
        }

        public void CancelCurrentAction()
        {
            _clientManufacturing.CancelCurrentAction();
        }

        public void CheckThermocyclerPressurization(ThermoListPoco selectedThermos, CommonDataEnumTypes.SettingsMode settingsMode)
        {
            _clientManufacturing.CheckThermocyclerPressurization(selectedThermos, settingsMode);
        }

        public void CheckThermocyclerPressureHolding(ThermoListPoco selectedThermos, CommonDataEnumTypes.SettingsMode settingsMode)
        {
            _clientManufacturing.CheckThermocyclerPressureHolding(selectedThermos, settingsMode);
        }

        public void CalibrateTemperatureCompensation(ThermoListPoco selectedThermos)
        {
            _clientManufacturing.CalibrateTemperatureCompensation(selectedThermos);
        }

        public void CheckTemperatureCompensation(ThermoListPoco selectedThermos)
        {
            _clientManufacturing.CheckTemperatureCompensation(selectedThermos);
        }

        public void CheckBimetalSafety(ThermoListPoco selectedThermos)
        {
            _clientManufacturing.CheckBimetalSafety(selectedThermos);
        }
        #endregion

        #region Dispose
        public void Dispose()
        {
            // Only the connection-state handler and the trace source are released here; the
            // per-module handlers are detached by the disconnection callback registered in
            // ConnectWrapped.
            _clientProxy.ConnectionStateChanged -= OnConnectionStateChanged;
            ((IDisposable)_traceSourceCommunication)?.Dispose();
        }

        #endregion IDisposable Support

        public void SetManufacturingParameter(StringPoco paramName, StringPoco paramValue)
        {
            _clientManufacturing.SetManufacturingParameter(paramName, paramValue);
        }

        public string GetManufacturingParameter(string paramPoco)
        {
            return _clientManufacturing.GetManufacturingParameter(new StringPoco { myString = paramPoco });
        }

        #endregion private methods

    }
}
