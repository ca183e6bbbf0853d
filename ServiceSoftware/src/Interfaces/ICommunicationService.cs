using CommonData.Data;
using CommunicationPocos;
using GalvoTro.Communication.Grpc;
using ServiceSoftware.Views.Robot;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using System.Windows.Threading;
using CommonDataEnumTypes;

namespace ServiceSoftware.Interfaces
{
    public interface ICommunicationService
    {
        #region Common
        /// <summary>
        /// Gets the global timer.
        /// </summary>
        /// <value>
        /// The global timer.
        /// </value>
        DispatcherTimer GlobalTimer { get; }

        /// <summary>
        /// When invoked, notify listeners the state of the xr controller has been changed
        /// </summary>
        event Action<ServiceControllerStatus> MainServiceStatusChanged;

        /// <summary>
        /// Occurs when connection changed.
        /// </summary>
        event Action<bool> ConnectionChanged;


        /// <summary>
        /// Connects to the server.
        /// </summary>
        void Connect();

        /// <summary>
        /// Disconnects from the server.
        /// </summary>
        void Disconnect();

        /// <summary>
        /// Determines whether [is main service active].
        /// </summary>
        /// <returns></returns>
        bool IsMainServiceActive();

        /// <summary>
        /// Gets the qx 700 controller status.
        /// </summary>
        /// <value>The qx 700 controller status.</value>
        ServiceControllerStatus QX700ControllerStatus { get; }

        /// <summary>
        /// Stops the qx700 controller.
        /// </summary>
        void StopQX700Controller();

        /// <summary>
        /// Restarts the software controller.
        /// </summary>
        void RestartQX700Controller();
        #endregion

        #region Instrument

        /// <summary>
        /// Switchs the instrument mode.
        /// </summary>
        void SwitchInstrumentMode();

        /// <summary>
        /// Initializes all modules.
        /// </summary>
        void InitializeAllModules();

        /// <summary>
        /// Stops all modules.
        /// </summary>
        void StopAll();

        /// <summary>
        /// Prepares the shutdown.
        /// </summary>
        /// <param name="openDoor">if set to <c>true</c> [open door].</param>
        void PrepareShutdown(bool openDoor);

        /// <summary>
        /// Gets the instrument mode.
        /// </summary>
        /// <value>The instrument mode.</value>
        InstrumentMode InstrumentMode { get; }

        /// <summary>
        /// Gets the state.
        /// </summary>
        /// <value>
        /// The state.
        /// </value>
        InstrumentState InstrumentState { get; }

        /// <summary>
        /// Gets the shutdown state.
        /// </summary>
        /// <value>
        /// The shutdown state.
        /// </value>
        ShutdownState ShutdownState { get; }

        /// <summary>
        /// Gets the serial number.
        /// </summary>
        /// <returns></returns>
        string GetSerialNumber();

        /// <summary>
        /// Sets the serial number.
        /// </summary>
        /// <param name="instrumentPoco">The instrument poco.</param>
        void SetSerialNumber(InstrumentPoco instrumentPoco);

        /// <summary>
        /// Sets the default qualifio adv thermocycler.
        /// </summary>
        /// <param name="instrumentPoco">The instrument poco.</param>
        void SetDisabledThermocycler(InstrumentPoco instrumentPoco);

        /// <summary>
        /// Gets the default name thermocycler.
        /// </summary>
        /// <returns></returns>
        InstrumentPoco GetDisabledThermocycler();

        /// <summary>
        /// Gets the license.
        /// </summary>
        /// <returns></returns>
        LicensePoco GetLicense();

        /// <summary>
        /// Occurs when [instrument state changed].
        /// </summary>
        public event Action<InstrumentPoco> InstrumentStateChanged;

        /// <summary>
        /// Occurs when [instrument mode changed].
        /// </summary>
        public event Action<InstrumentPoco> InstrumentModeChanged;

        /// <summary>
        /// Occurs when [shutdown state changed].
        /// </summary>
        public event Action<InstrumentPoco> ShutdownStateChanged;

        /// <summary>
        /// Occurs when [serial number changed].
        /// </summary>
        public event Action<InstrumentPoco> SerialNumberChanged;
        #endregion


        #region Robot
        /// <summary>
        /// Electronic board properties.
        /// </summary>
        /// <returns></returns>
        ElecBoardPropertiesPoco ElecBoardProperties(ElectronicBoardID Board);

        /// <summary>
        /// Launchs the flash all robotic control boards command.
        /// </summary>
        /// <param name="Board">The board.</param>
        /// <returns></returns>
        RoboticCmdPoco LaunchDownloadFirmware(ElectronicBoardID Board);

        /// <summary>
        /// Axes the absolute move command.
        /// </summary>
        /// <param name="Axis">The axis.</param>
        /// <param name="AbsPos">The Absolute position in steps.</param>
        /// <param name="callingMode">The calling mode: Synchronous/Asynchrounous</param>
        /// <returns></returns>
        RoboticCmdPoco AxisAbsoluteMove(RoboticAxisID Axis, uint AbsPos, CallingMode callingMode);

        /// <summary>
        /// Axes the absolute move command in millimeter.
        /// </summary>
        /// <param name="Axis">The axis.</param>
        /// <param name="AbsPos">The Absolute position in mm.</param>
        /// <param name="callingMode">The calling mode: Synchronous/Asynchrounous</param>
        /// <returns></returns>
        RoboticCmdPoco AxisAbsoluteMoveMm(RoboticAxisID Axis, float AbsPos, CallingMode callingMode);

        /// <summary>
        /// Axes the relative move command.
        /// </summary>
        /// <param name="Axis">The axis.</param>
        /// <param name="Pos">The position in steps.</param>
        /// <param name="Direction">0 = Forward; 1 = Backward.</param>
        /// <param name="callingMode">The calling mode: Synchronous/Asynchrounous</param>
        /// <returns></returns>
        RoboticCmdPoco AxisRelativeMove(RoboticAxisID Axis, uint Pos, byte Direction, CallingMode callingMode);

        /// <summary>
        /// Axes the relative move command in millimeter.
        /// </summary>
        /// <param name="Axis">The axis.</param>
        /// <param name="Pos">The position in mm.</param>
        /// <param name="Direction">0 = Forward; 1 = Backward.</param>
        /// <param name="callingMode">The calling mode: Synchronous/Asynchrounous</param>
        /// <returns></returns>
        RoboticCmdPoco AxisRelativeMoveMm(RoboticAxisID Axis, float Pos, byte Direction, CallingMode callingMode);

        /// <summary>
        /// Axes the home search command.
        /// </summary>
        /// <param name="Axis">The axis.</param>
        /// <param name="callingMode">The calling mode: Synchronous/Asynchrounous</param>
        /// <returns></returns>
        RoboticCmdPoco AxisHomeSearch(RoboticAxisID Axis, CallingMode callingMode);

        /// <summary>
        /// Axes the go home position command.
        /// </summary>
        /// <param name="Axis">The axis.</param>
        /// <param name="callingMode">The calling mode: Synchronous/Asynchrounous</param>
        /// <returns></returns>
        RoboticCmdPoco AxisGoHomePosition(RoboticAxisID Axis, CallingMode callingMode);

        /// <summary>
        /// Axes the free wheel command.
        /// </summary>
        /// <param name="Axis">The axis.</param>
        void AxisFreeWheel(RoboticAxisID Axis);

        /// <summary>
        /// Axes the soft stop and hold command.
        /// </summary>
        /// <param name="Axis">The axis.</param>
        void AxisSoftStopAndHold(RoboticAxisID Axis);

        /// <summary>
        /// Axeses the is free wheel.
        /// </summary>
        /// <param name="Axis">The axis.</param>
        /// <returns></returns>
        bool AxisIsFreeWheel(RoboticAxisID Axis);

        /// <summary>
        /// Gets the position of axe is ok
        /// </summary>
        /// <param name="Axis"></param>
        /// <returns></returns>
        bool AxisIsPositionOK(RoboticAxisID Axis);

        /// <summary>
        /// Gets a value that indicates whether the state of the home sensor is high
        /// </summary>
        /// <param name="Axis">The axis.</param>
        /// <returns></returns>
        bool AxisHomeSensorActive(RoboticAxisID Axis);

        /// <summary>
        /// Gets the position in millimeter of the specified axis.
        /// </summary>
        /// <param name="Axis">The axis.</param>
        /// <returns></returns>
        float AxisGetPositionMm(RoboticAxisID Axis);

        /// <summary>
        /// Axises the set MPS.
        /// </summary>
        /// <param name="Axis">The axis.</param>
        /// <param name="MPS">The maximun peak steady speed </param>
        void AxisSetMPS(RoboticAxisID Axis, MovementSet MPS);

        /// <summary>
        /// Occurs when [robot changed].
        /// </summary>
        public event Action<RobotPoco> RobotChanged;

        /// <summary>
        /// Gets the robot properties.
        /// </summary>
        /// <value>
        /// The robot properties.
        /// </value>
        RobotPoco RobotProperties { get; }

        /// <summary>
        /// Robot initialization command.
        /// </summary>
        void RobotInitialize();

        /// <summary>
        /// Moves the pinch
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="callingMode">The calling mode: Synchronous/Asynchrounous</param>
        /// <returns></returns>
        RoboticCmdPoco MovePinch(PinchRequest request, CallingMode callingMode);

        /// <summary>
        /// Robots set pinch state.
        /// </summary>
        /// <param name="state">The state.</param>
        void RobotSetPinchState(PinchRequest state);

        /// <summary>
        /// Robots the get pinch state.
        /// </summary>
        /// <returns></returns>
        PinchStatus RobotGetPinchState();

        /// <summary>
        /// Gets the chip in pinch state.
        /// </summary>
        /// <returns></returns>
        ChipInPinchPoco GetChipInPinchState();

        /// <summary>
        /// Moves the chip.
        /// </summary>
        /// <param name="From">From.</param>
        /// <param name="To">To.</param>
        /// <param name="movementSet">The movement set.</param>
        /// <returns></returns>
        RoboticCmdPoco MoveChip(RoboticLocation From, RoboticLocation To, MovementSet movementSet);

        /// <summary>
        /// Moves the ruby tile to camera.
        /// </summary>
        /// <param name="From">The RoboticLocation -> From Where we starting</param>
        /// <param name="tile">The RubyChamber Tile to move -> To Which tile we want to move</param>
        /// <param name="image">The RubyTileImage Image tile that we want to move the chip</param>
        /// <param name="zOffset">The z offset max float - What's the value of Offset for the Imaging</param>
        /// <returns></returns>
        RoboticCmdPoco MoveRubyTileToCamera(RoboticLocation From, RubyChamber tile, RubyTileImage image, float zOffset = 0.0f);

        /// <summary>
        /// Moves the S4 ni o tile to camera.
        /// </summary>
        /// <param name="From">From.</param>
        /// <param name="tile">The tile.</param>
        /// <param name="image">The image.</param>
        /// <param name="zOffset">The z offset.</param>
        /// <returns></returns>
        RoboticCmdPoco MoveS4NiOTileToCamera(RoboticLocation From, S4NiOChamber tile, S4NiOTileImage image, float zOffset = 0.0f);

        /// <summary>
        /// Moves the grabbed chip to z offset.
        /// </summary>
        /// <param name="zOffset">The z offset.</param>
        /// <param name="Mode">The mode.</param>
        /// <returns></returns>
        RoboticCmdPoco MoveGrabbedChipToZOffset(float zOffset, CallingMode Mode);
        
        /// <summary>
        /// Moves the chip back to wa.
        /// </summary>
        /// <param name="To">To.</param>
        /// <returns></returns>
        RoboticCmdPoco MoveChipBackToWA(RoboticLocation To);

        /// <summary>
        /// Gos to location.
        /// </summary>
        /// <param name="To">The location.</param>
        /// <param name="approach">if set to <c>true</c> [approach].</param>
        /// <returns></returns>
        RoboticCmdPoco GoToLocation(RoboticLocation To, bool approach);

        /// <summary>
        /// Gets the robotic location position.
        /// </summary>
        /// <param name="location">The location.</param>
        /// <returns></returns>
        LocationPositionPoco GetRoboticLocationPosition(RoboticLocation location);

        /// <summary>
        /// Gets the current position.
        /// </summary>
        /// <returns></returns>
        LocationPositionPoco GetCurrentPosition();

        /// <summary>
        /// Computes and saves chip zpositions.
        /// </summary>
        /// <param name="chip">The chip.</param>
        /// <param name="zB_Position">The z b_ position.</param>
        /// <param name="zG_Position">The z g_ position.</param>
        /// <returns></returns>
        int ComputeAndSaveChipTilesZPositions(CommonDataEnumTypes.ChipType chip, float zB_Position, float zG_Position);

        /// <summary>
        /// Computes the and save chip tiles xy positions.
        /// </summary>
        /// <param name="tile_xyPos">The tile xy pos.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        int ComputeAndSaveChipTilesXYPositions(Tile_XYPosition tile_xyPos, float value);

        /// <summary>
        /// Saves the current position in parameters.
        /// </summary>
        /// <param name="locationToSave">The location to save.</param>
        /// <param name="saveZPosition">if set to <c>true</c> [save z position].</param>
        void SaveCurrentPositionInParameters(RoboticLocation locationToSave, bool saveZPosition = true);

        /// <summary>
        /// Overrides the position parameter value.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <param name="locationToSave">The location to save.</param>
        void OverridePositionParameterValue((float, float, float) position, RoboticLocation locationToSave);

        /// <summary>
        /// Gets the lids statuses.
        /// </summary>
        /// <returns></returns>
        RobotPoco GetLidsStatuses();

        /// <summary>
        /// Moves the lid.
        /// </summary>
        /// <param name="thermo">The thermo.</param>
        /// <param name="request">The request.</param>
        /// <param name="mode">The mode.</param>
        /// <param name="throwException"></param>
        /// <returns></returns>
        RoboticCmdPoco MoveLid(ThermoID thermo, LidRequest request, CallingMode mode, bool throwException = false);

        /// <summary>
        /// Gets the robot sensors.
        /// </summary>
        /// <returns></returns>
        RobotSensorStatesPoco GetRobotSensors();

        /// <summary>
        /// Checks the robot command status.
        /// </summary>
        /// <param name="cmd">The command.</param>
        /// <returns></returns>
        RoboticCmdPoco CheckRobotCmdStatus(RoboticCmdPoco cmd);

        #endregion

        #region Pressure
        /// <summary>
        /// Occurs when [pressure changed].
        /// </summary>
        public event Action<PressurePoco> PressureChanged;

        /// <summary>
        /// Gets the pressure properties.
        /// </summary>
        /// <value>
        /// The pressure properties.
        /// </value>
        PressurePoco PressureProperties { get; }

        /// <summary>
        /// Pressures the initialize.
        /// </summary>
        void PressureInitialize();

        /// <summary>
        /// Gets the regulation tank state.
        /// </summary>
        /// <returns></returns>
        bool GetRegulationTankState();

        /// <summary>
        /// Sets the regulation tank.
        /// </summary>
        /// <param name="activate">if set to <c>true</c> [activate].</param>
        /// <param name="pressure">The pressure.</param>
        void SetRegulationTank(bool activate, ushort pressure);

        /// <summary>
        /// Gets the regulation thermocycler.
        /// </summary>
        /// <returns></returns>
        bool GetRegulationThermocyclerState(ThermoID thermo);

        /// <summary>
        /// Sets the regulation thermocycler.
        /// </summary>
        /// <param name="activation">if set to <c>true</c> [activation].</param>
        /// <param name="pressure">The pressure.</param>
        /// <param name="slope"></param>
        void SetRegulationThermocycler(ThermoID thermo, bool activation, ushort pressure, float slope);

        /// <summary>
        /// Stops the regulation thermocycler.
        /// </summary>
        /// <param name="thermo">The thermo.</param>
        void StopRegulationThermocycler(ThermoID thermo);

        /// <summary>
        /// Gets the pressures.
        /// </summary>
        void GetPressures();

        /// <summary>
        /// Reads the pressure tank.
        /// </summary>
        /// <returns></returns>
        float ReadPressureTank();

        /// <summary>
        /// Reads the pressure thermocycler.
        /// </summary>
        /// <param name="thermo"></param>
        /// <returns></returns>
        float ReadPressureThermocycler(ThermoID thermo);

        /// <summary>
        /// Reads the pressure setpoint thermocycler.
        /// </summary>
        /// <param name="thermo"></param>
        /// <returns></returns>
        uint ReadPressureSetpoint(ThermoID thermo);

        #region temperatures
        /// <summary>
        /// Gets the in out temperatures.
        /// </summary>
        void GetInOutTemperatures();

        /// <summary>
        /// Reads the internal temperature.
        /// </summary>
        /// <returns></returns>
        float ReadInternalTemperature();
        #endregion

        /// <summary>
        /// Thermocyclers the lid lock.
        /// </summary>
        /// <param name="thermo">The thermo.</param>
        /// <param name="lck">if set to <c>true</c> [LCK].</param>
        /// <param name="callingMode">The calling mode: Synchronous/Asynchrounous</param>
        /// <returns></returns>
        RoboticCmdPoco ThermocyclerLidLock(ThermoID thermo, bool lck, CallingMode callingMode);

        /// <summary>
        /// Gets the reached duration
        /// </summary>
        /// <returns></returns>
        int GetLidLockDuration(ThermoID thermo);

        /// <summary>
        /// Gets the electrovalve thermocycler.
        /// </summary>
        /// <param name="thermo">The thermo.</param>
        /// <returns></returns>
        bool? GetElectrovalveThermocycler(ThermoID thermo);
        #region valves

        /// <summary>
        /// Gets the pressure valve configuration.
        /// </summary>
        /// <param name="thermo">The thermo.</param>
        /// <returns></returns>
        PressureValvesPoco GetPressureValveConfiguration(ThermoID thermo);

        /// <summary>
        /// Copies the pressure valve configuration to board.
        /// </summary>
        /// <param name="thermo">The thermo.</param>
        void CopyPressureValveConfigurationToBoard(ThermoID thermo);

        /// <summary>
        /// Copies the pressure valve configuration to parameters.
        /// </summary>
        /// <param name="thermo">The thermo.</param>
        void CopyPressureValveConfigurationToParameters(ThermoID thermo);
        #endregion
        
        
        /// <summary>
        /// Checks the pressure command status.
        /// </summary>
        /// <param name="cmd">The command.</param>
        /// <returns></returns>
        RoboticCmdPoco CheckPressureCmdStatus(RoboticCmdPoco cmd);

        /// <summary>
        /// Determines whether [is tank in pressure regulation regulated].
        /// </summary>
        /// <returns></returns>
        bool IsTankInPressureRegulationRegulated();

        /// <summary>
        /// Determines whether [is tank in pressure regulation].
        /// </summary>
        /// <returns></returns>
        bool IsTankInPressureRegulation();

        /// <summary>
        /// Determines whether [is thermo pressure in regulation].
        /// </summary>
        /// <param name="thermo">The thermo.</param>
        /// <returns></returns>
        bool IsThermoPressureInRegulation(ThermoID thermo);

        /// <summary>
        /// Determines whether [is thermo pressure in regulation regulated].
        /// </summary>
        /// <param name="thermo">The thermo.</param>
        /// <returns></returns>
        bool IsThermoPressureInRegulationRegulated(ThermoID thermo);

        /// <summary>
        /// Reads the thermo pressure error.
        /// </summary>
        /// <param name="thermo">The thermo.</param>
        /// <returns></returns>
        bool ReadThermoPressureError(ThermoID thermo);

        /// <summary>
        /// Sets the general fan activation.
        /// </summary>
        /// <param name="activation">if set to <c>true</c> [activation].</param>
        void SetGeneralFanActivation(bool activation);

        /// <summary>
        /// Exports the pressure parameters.
        /// </summary>
        /// <param name="filename">The filename.</param>
        void ExportPressureParameters(string filename);

        /// <summary>
        /// Imports the pressure parameters.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <exception cref="System.IO.FileNotFoundException"></exception>
        void ImportPressureParameters(string filename);
        #endregion

        #region Thermocycler
        /// <summary>
        /// Occurs when [thermocycler changed].
        /// </summary>
        public event Action<ThermoPoco> ThermocyclerChanged;

        /// <summary>
        /// Thermos the properties.
        /// </summary>
        /// <param name="thermo">The thermo.</param>
        /// <returns></returns>
        ThermoPoco ThermocyclerProperties(ThermoID thermo);

        /// <summary>
        /// Thermocyclers the initialize.
        /// </summary>
        /// <param name="thermo">The thermo.</param>
        void ThermocyclerInitialize(ThermoID thermo);

        /// <summary>
        /// Gets the thermocycler version.
        /// </summary>
        /// <param name="thermo">The thermo.</param>
        /// <returns></returns>
        string GetThermocyclerVersion(ThermoID thermo);

        /// <summary>
        /// Updates the states thermo.
        /// </summary>
        void UpdateStatesThermo();


        /// <summary>
        /// Gets the PID status.
        /// </summary>
        /// <param name="thermo">The thermo.</param>
        /// <param name="pid">The pid.</param>
        /// <returns></returns>
        PIDPoco GetPIDStatus(ThermoID thermo, char pid);

        /// <summary>
        /// Sets the temperature.
        /// </summary>
        /// <param name="thermo">The thermo.</param>
        /// <param name="pid">The pid.</param>
        /// <param name="temperature">The temperature.</param>
        void SetTemperature(ThermoID thermo, char pid, float temperature);

        /// <summary>
        /// Sets the PID regulation.
        /// </summary>
        /// <param name="thermo">The thermo.</param>
        /// <param name="pid">The pid.</param>
        /// <param name="activation">if set to <c>true</c> [activation].</param>
        void SetPIDRegulation(ThermoID thermo, char pid, bool activation);

        /// <summary>
        /// Activates the fan.
        /// </summary>
        /// <param name="thermo">The thermo.</param>
        /// <param name="activate">if set to <c>true</c> [activate].</param>
        void ActivateFan(ThermoID thermo, bool activate);

        /// <summary>
        /// Gets the thermocycler heatsink temperature.
        /// </summary>
        /// <param name="thermo">The thermo.</param>
        /// <returns></returns>
        float GetThermocyclerHeatsinkTemperature(ThermoID thermo);

        /// <summary>
        /// Gets the fan status.
        /// </summary>
        /// <param name="thermo">The thermo.</param>
        /// <returns></returns>
        FanStatus GetFanStatus(ThermoID thermo);

        /// <summary>
        /// Checks the thermocycler command status.
        /// </summary>
        /// <param name="cmd">The command.</param>
        /// <param name="thermo">The thermo.</param>
        /// <returns></returns>
        RoboticCmdPoco CheckThermoCmdStatus(RoboticCmdPoco cmd, ThermoID thermo);

        /// <summary>
        /// Gets the lid lock statuses.
        /// </summary>
        /// <param name="thermo">The thermo.</param>
        /// <returns></returns>
        LidLockUnlockPoco GetLidLockStatuses(ThermoID thermo);
        #region Offsets Temperature

        /// <summary>
        /// Gets the offsets for TC1.
        /// </summary>
        /// <returns></returns>
        OffsetTCPoco GetOffsetsTemperature(ThermoID thermo);

        /// <summary>
        /// Resets the TC1 offsets.
        /// </summary>
        void ResetOffsetsTemperature(ThermoID thermo);

        /// <summary>
        /// Saves the offsets for TC1.
        /// </summary>
        /// <param name="offsets">The offsets.</param>
        void SaveOffsetsTemperature(ThermoID thermo, OffsetTCPoco offsets);

        /// <summary>
        /// Imports the offsets temperature.
        /// </summary>
        /// <param name="thermoID">The thermo identifier.</param>
        /// <param name="fullName">The file filename.</param>
        void ImportOffsetsTemperature(ThermoID thermoID, string fullName);

        /// <summary>
        /// Exports the offsets temperature.
        /// </summary>
        /// <param name="thermoID">The thermo identifier.</param>
        /// <param name="offsets">The offsets.</param>
        /// <param name="fullName">The file filename.</param>
        void ExportOffsetsTemperature(ThermoID thermoID, OffsetTCPoco offsets, string fullName);

        #endregion

        #endregion

        #region IMF
        /// <summary>
        /// Sets the color.
        /// </summary>
        /// <param name="areaID">The area identifier.</param>
        /// <param name="color">The color.</param>
        void SetColor(ImfArea areaID, ColorPoco color);

        /// <summary>
        /// Sets the blink.
        /// </summary>
        /// <param name="areaID">The area identifier.</param>
        /// <param name="color1">The color1.</param>
        /// <param name="color2">The color2.</param>
        /// <param name="delay1">The delay1.</param>
        /// <param name="delay2">The delay2.</param>
        void SetBlink(ImfArea areaID, ColorPoco color1, ColorPoco color2, ushort delay1, ushort delay2);

        /// <summary>
        /// Turns the off area.
        /// </summary>
        /// <param name="areaID">The area identifier.</param>
        void TurnOffArea(ImfArea areaID);

        /// <summary>
        /// Turns the off imf.
        /// </summary>
        void TurnOffIMF();
        #endregion

        #region Robotic      
        /// <summary>
        /// Occurs when [robotic changed].
        /// </summary>
        public event Action<RoboticPoco> RoboticChanged;

        /// <summary>
        /// Starts the thermo cycle.
        /// </summary>
        /// <param name="roboticPoco">The robotic poco.</param>
        void StartThermoCycle(RoboticPoco roboticPoco);

        /// <summary>
        /// Stops the thermo cycle.
        /// </summary>
        /// <param name="roboticPoco">The robotic poco.</param>
        void StopThermoCycle(RoboticPoco roboticPoco);
        #endregion

        #region FF


        #region AmplicationProgress

        #endregion


        /// <summary>
        /// Launches the flat field calibration.
        /// </summary>
        /// <param name="selectedLed">The selected led.</param>
        /// <returns>RoboticCmd message</returns>
        RoboticCmdPoco LaunchFlatFieldCalibration(int selectedLed);

        /// <summary>
        /// Stops the flat field sequence.
        /// </summary>
        void StopFlatFieldSequence();

        /// <summary>
        /// Gets the amplification progress.
        /// </summary>
        /// <returns></returns>
        TCProgramsProgressPoco GetAmplificationProgress();

        /// <summary>
        /// Occurs when [flat field calibration progress].
        /// </summary>
        public event Action<FlatFieldCalibrationProgressPoco> FlatFieldCalibrationProgress;

        /// <summary>
        /// Occurs when [flat field calibration new correction].
        /// </summary>
        public event Action<FlatFieldNewCorrectionPoco> FlatFieldCalibrationNewCorrection;
        #endregion

        #region Door
        /// <summary>
        /// Operations the open door.
        /// </summary>
        public void OpenDoor();

        /// <summary>
        /// Gets the door properties    
        /// </summary>
        /// <returns></returns>
        DoorPoco GetDoorProperties();

        #endregion

        #region Optical
        /// <summary>
        /// Occurs when [optical changed].
        /// </summary>
        public event Action<OpticalPoco> OpticalChanged;

        /// <summary>
        /// Occurs when [new image].
        /// </summary>
        public event Action<ImagePoco> NewImage;

        /// <summary>
        /// Occurs when [optical exception occured].
        /// </summary>
        public event Action<ExceptionPoco> OpticalExceptionOccured;

        /// <summary>
        /// Gets the optical properties.
        /// </summary>
        /// <value>
        /// The optical properties.
        /// </value>
        OpticalPoco OpticalProperties { get; }

        /// <summary>
        /// Optics the module initialize.
        /// </summary>
        void OpticalModuleInitialize();

        /// <summary>
        /// Takes the photo command.
        /// </summary>
        /// <param name="currentInLed">The current in led.</param>
        /// <param name="selectedLed">The selected led id.</param>
        void TakePhoto(int currentInLed, int selectedLed);

        /// <summary>
        /// Stops the video stream.
        /// </summary>
        void StopVideoStream();

        /// <summary>
        /// Starts the video stream.
        /// </summary>
        /// <param name="currentInLed">The current in led.</param>
        /// <param name="selectedLed">The selected led.</param>
        void StartVideoStream(int currentInLed, int? selectedLed = null);

        /// <summary>
        /// Optics the checkcommands status.
        /// </summary>
        /// <param name="cmd">The cmd.</param>
        /// <returns></returns>
        RoboticCmdPoco CheckOpticalCmdStatus(RoboticCmdPoco cmd);

        /// <summary>
        /// Saves the ratio image.
        /// </summary>
        /// <param name="ratio">The ratio.</param>
        void SaveRatioImage(float ratio);

        /// <summary>
        /// Gets the ratio image parameter.
        /// </summary>
        /// <returns></returns>
        RatioImagePoco GetRatioImageParameter();

        /// <summary>
        /// Gets the calculated ratio info.
        /// </summary>
        /// <returns></returns>
        RatioImagePoco GetCalculatedRatioInfo();

        /// <summary>
        /// Gets the led power measure.
        /// </summary>
        /// <param name="LedId">The led id.</param>
        /// <returns></returns>
        double GetLedPowerMeasure(FlashLedsID LedId);
        /// <summary>
        /// Exports the optical parameters.
        /// </summary>
        /// <param name="filename">The filename.</param>
        void ExportOpticalParameters(string filename);

        /// <summary>
        /// Imports the optical parameters.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <exception cref="System.IO.FileNotFoundException"></exception>
        void ImportOpticalParameters(string filename);

        #endregion

        #region Camera

        /// <summary>
        /// Occurs when [camera changed].
        /// </summary>
        public event Action<CameraPoco> CameraChanged;

        /// <summary>
        /// Occurs when [parameters set changed].
        /// </summary>
        public event Action<CameraParametersPoco> ParametersSetChanged;

        /// <summary>
        /// Occurs when [camera information version loaded].
        /// </summary>
        public event Action CameraInfoVersionLoaded;

        /// <summary>
        /// Gets the camera parameters.
        /// </summary>
        /// <value>
        /// The camera parameters.
        /// </value>
        CameraParametersPoco CameraParameters { get; }

        /// <summary>
        /// Sends the parameters.
        /// </summary>
        /// <param name="cameraParameters">The camera parameters.</param>
        void SendParameters(CameraParametersPoco cameraParameters);

        /// <summary>
        /// Occurs when [white led switch off].
        /// </summary>
        public event Action WhiteLedSwitchOff;

        /// <summary>
        /// Gets if the white led switch off was determined
        /// </summary>
        /// <returns></returns>
        bool GetWarmupState();
        #endregion

        #region Leds

        /// <summary>
        /// Reads the leds temperatures.
        /// </summary>
        /// <returns></returns>
        LedsTempPoco ReadLedsTemperatures();

        /// <summary>
        /// Sets the leds temperature regulation.
        /// </summary>
        /// <param name="regulated">if set to <c>true</c> [regulated].</param>
        void SetLedsTemperatureRegulation(bool regulated);

        /// <summary>
        /// Gets the leds features.
        /// </summary>
        /// <returns></returns>
        LedsFeaturesPoco GetLedsFeatures();

        /// <summary>
        /// Gets the led position parameter.
        /// </summary>
        /// <param name="LedID">The led identifier.</param>
        /// <returns></returns>
        float GetLedPositionParameter(FlashLedsID LedID);
       
  
        /// <summary>
        /// Gets the width of the led gain.
        /// </summary>
        /// <param name="LedID">The led identifier.</param>
        /// <returns></returns>
        int GetLedGainParameter(FlashLedsID LedID);

        /// <summary>
        /// Gets the width of the led exposure.
        /// </summary>
        /// <param name="LedID">The led identifier.</param>
        /// <returns></returns>
        double GetLedExposureParameter(FlashLedsID LedID);


        /// <summary>
        /// Gets the white led gain.
        /// </summary>
        /// <returns></returns>
        int GetWhiteLedGainParameter();

        /// <summary>
        /// Gets the white led exposure.
        /// </summary>
        /// <returns></returns>
        double GetWhiteLedExposureParameter();

        /// <summary>
        /// Saves the current led axis position in parameters.
        /// </summary>
        /// <param name="ledID">The led identifier.</param>
        void SaveCurrentLedAxisPositionInParameters(FlashLedsID ledID);

  
   

        /// <summary>
        /// Saves the led current grab in parameters.
        /// </summary>
        /// <param name="current">The current.</param>
        void SaveLEDCurrentInParameters(FlashLedsID ledID, int current);

        /// <summary>
        /// Moves the led on camera.
        /// </summary>
        /// <returns></returns>
        RoboticCmdPoco MoveLedOnCamera(FlashLedsID LedID, CallingMode Mode);

        /// <summary>
        /// Activates the deactivate white led.
        /// </summary>
        void ActivateDeactivateWhiteLed(bool on);
        #endregion

        #region Loading Module

        /// <summary>
        /// Occurs when [loading module changed].
        /// </summary>
        public event Action<LoadingPoco> LoadingModuleChanged;

        /// <summary>
        /// Occurs when [detected barcodes].
        /// </summary>
        public event Action<LoadingBarcodesPoco> DetectedBarcodes;


        /// <summary>
        /// Gets the loading module properties.
        /// </summary>
        /// <value>
        /// The loading module properties.
        /// </value>
        LoadingPoco LoadingModuleProperties { get; }

        /// <summary>
        /// Loadings the module initialize.
        /// </summary>
        void LoadingModuleInitialize();

        /// <summary>
        /// Moves the NCT from insert to loader.
        /// </summary>
        /// <param name="slot">The slot.</param>
        /// <param name="mode">The mode.</param>
        /// <param name="checkNctInserted">if set to <c>true</c> [check nct inserted].</param>
        /// <param name="throwException">if true, throw exception on error, if not store it in the robotic command result LastError</param>
        /// <returns></returns>
        public RoboticCmdPoco MoveNctFromInsertToLoader(LoaderLocation slot, CallingMode mode, bool checkNctInserted, bool throwException);

        /// <summary>
        /// Moves the NCT from loader to outside.
        /// </summary>
        /// <param name="slot">The slot.</param>
        /// <param name="mode">The mode.</param>
        /// <returns></returns>
        /// <param name="throwException">if true, throw exception on error, if not store it in the robotic command result LastError</param>
        public RoboticCmdPoco MoveNctFromLoaderToOutside(LoaderLocation slot, CallingMode mode, bool throwException);

        /// <summary>
        /// Moves the NCT from wa to slot.
        /// </summary>
        /// <param name="slot">The slot.</param>
        /// <param name="mode">The mode.</param>
        /// <returns></returns>
        /// <param name="throwException">if true, throw exception on error, if not store it in the robotic command result LastError</param>
        public RoboticCmdPoco MoveNctFromWaToSlot(LoaderLocation slot, CallingMode mode, bool throwException);

        /// <summary>
        /// Moves the NCT from slot to wa.
        /// </summary>
        /// <param name="slot">The slot.</param>
        /// <param name="mode">The mode.</param>
        /// <returns></returns>
        /// <param name="throwException">if true, throw exception on error, if not store it in the robotic command result LastError</param>
        public RoboticCmdPoco MoveNctFromSlotToWa(LoaderLocation slot, CallingMode mode, bool throwException);

        /// <summary>
        /// Moves the NCT from insert to outside.
        /// </summary>
        /// <param name="slot">The slot.</param>
        /// <param name="mode">The mode.</param>
        /// <returns></returns>
        /// <param name="throwException">if true, throw exception on error, if not store it in the robotic command result LastError</param>
        public RoboticCmdPoco MoveNctFromInsertToOutside(LoaderLocation slot, CallingMode mode, bool throwException);

        /// <summary>
        /// Gets the loading positions.
        /// </summary>
        /// <returns></returns>
        LoadingPositionsPoco GetLoadingPositions();

        /// <summary>
        /// Gets the loading sensors.
        /// </summary>
        /// <returns></returns>
        LoadingSensorStatesPoco GetLoadingSensors();

        /// <summary>
        /// Reads the barcodes.
        /// </summary>
        /// <returns></returns>
        LoadingBarcodesPoco ReadBarcodes();

        /// <summary>
        /// Setups the bc readers.
        /// </summary>
        void SetupBCReaders();

        /// <summary>
        /// Loadings the save lift location in parameters.
        /// </summary>
        /// <param name="location">The location.</param>
        void LoadingSaveLiftLocationInParameters(LiftLocation location);

        /// <summary>
        /// Loadings the save fork location in parameters.
        /// </summary>
        /// <param name="location">The location.</param>
        void LoadingSaveForkLocationInParameters(ForkLocation location);

        /// <summary>
        /// Loadings the save basket location in parameters.
        /// </summary>
        /// <param name="location">The location.</param>
        void LoadingSaveBasketLocationInParameters(BasketLocation location);


        /// <summary>
        /// Checks the loading command status.
        /// </summary>
        /// <param name="cmd">The command.</param>
        /// <returns></returns>
        RoboticCmdPoco CheckLoadingCmdStatus(RoboticCmdPoco cmd);

        /// <summary>
        /// Exports the loading parameters.
        /// </summary>
        /// <param name="filename">The filename.</param>
        void ExportLoadingParameters(string filename);

        /// <summary>
        /// Imports the loading parameters.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <exception cref="System.IO.FileNotFoundException"></exception>
        void ImportLoadingParameters(string filename);
        #endregion

        #region Features
        /// <summary>
        /// Gets the feature.
        /// </summary>
        /// <param name="feature">The feature.</param>
        /// <returns></returns>
        FeaturePoco GetFeature(Features feature);

        /// <summary>
        /// Gets all features.
        /// </summary>
        /// <returns></returns>
        List<FeaturePoco> GetAllFeatures();


        /// <summary>
        /// Gets the features.
        /// </summary>
        /// <param name="status">The new status of the feature.</param>
        /// <returns></returns>
        List<FeaturePoco> GetFeatures(FeatureStatus status);

        /// <summary>
        /// Acknowledges the fault.
        /// </summary>
        /// <param name="feature">The feature id.</param>
        void AcknowledgeFeatureInFault(Features feature);

        /// <summary>
        /// Occurs when [feature status changed].
        /// </summary>
        public event Action<FeaturePoco> FeatureStatusChanged;
        #endregion

        #region LightMeter
        /// <summary>
        /// Powers the meter connect.
        /// </summary>
        void ConnectPowerMeter();

        /// <summary>
        /// Powers the meter disconnect.
        /// </summary>
        void DisconnectPowerMeter();

        /// <summary>
        /// Tests if is connected.
        /// </summary>
        bool IsPowerMeterConnected();

        /// <summary>
        /// Sets the wave length.
        /// </summary>
        /// <param name="waveLength">Length of the wave.</param>
        void SetWaveLength(double waveLength);

        /// <summary>
        /// Reads the power.
        /// </summary>
        /// <returns></returns>
        double ReadPower();
        #endregion

        #region Manufacturing

        /// <summary>
        /// Occurs when [new value autoadjust led current].
        /// </summary>
        public event Action<AutoAdjustLedPositionPoco> NewValueAutoAdjustLedPositions;

        /// <summary>
        /// Starts the auto adjust led current sequence.
        /// </summary>
        /// <param name="led">The led.</param>
        RoboticCmdPoco StartAutoAdjustLedPositions(FlashLedsID led);

        /// <summary>
        /// Gets the position of the auto adjusted led.
        /// </summary>
        /// <param name="led">The led.</param>
        /// <returns>Position of the auto adjusted led</returns>
        float? GetAutoAdjustedLedPosition(FlashLedsID led);

        /// <summary>
        /// Stops the auto adjust led position sequence.
        /// </summary>
        void StopAutoAdjustLedPositionSequence();

        /// <summary>
        /// Occurs when [new value autoadjust led current].
        /// </summary>
        public event Action<AutoAdjustLedCurrentPoco> NewValueAutoAdjustLedCurrents;

        /// <summary>
        /// Starts the auto adjust led current sequence.
        /// </summary>
        /// <param name="led">The led.</param>
        RoboticCmdPoco StartAutoAdjustLedCurrents(FlashLedsID led);

        /// <summary>
        /// Stops the auto adjust led current sequence.
        /// </summary>
        void StopAutoAdjustLedCurrentSequence();


        /// <summary>
        /// Launches the test z focus.
        /// </summary>
        /// <param name="currentLed">The current in led.</param>
        /// <param name="selectedLed">The selected led.</param>
        RoboticCmdPoco LaunchTestZFocus(int currentLed, int selectedLed);

        /// <summary>
        /// Stops the focus sequence.
        /// </summary>
        void StopFocusSequence();

        /// <summary>
        /// Launches the adjust z focus.
        /// </summary>
        RoboticCmdPoco LaunchAdjustZFocus();
        /// <summary>
        /// New focus point calculated.
        /// </summary>
        public event Action<ZFocusPoco> NewFocusPointCalculated;

        /// <summary>
        /// Launches the ratio measurement.
        /// </summary>
        RoboticCmdPoco LaunchRatioMeasurement();
        /// <summary>
        /// Occurs when [optical changed].
        /// </summary>
        public event Action ManufacturingStatusChanged;

        /// <summary>
        /// Occurs when [manufacturing command finished].
        /// </summary>
        public event Action ManufacturingActionCompleted;

        /// <summary>
        /// Resets the function status.
        /// </summary>
        /// <param name="function">The function.</param>
        /// <param name="module">The module.</param>
        /// <param name="settingsMode">The settings mode.</param>
        void ResetFunctionStatus(ManufacturingFunction function, RoboticModuleName module, SettingsMode settingsMode);

        /// <summary>
        /// Gets the manufacturing functions statuses.
        /// </summary>
        /// <returns></returns>
        List<ManufacturingFunctionStatusPoco> GetManufacturingFunctionsStatus();

        #region Pressure Manufacturing

        /// <summary>
        /// Checks the full pressure up and down.
        /// </summary>
        /// <param name="selectedThermos">The selected thermos.</param>
        void CheckFullPressureUpAndDown(ThermoListPoco selectedThermos);

        /// <summary>
        /// Checks the tank pressurization.
        /// </summary>
        /// <returns></returns>
        void CheckTankPressurization();


        /// <summary>
        /// Checks the thermocycler pressurization.
        /// </summary>
        /// <param name="selectedThermos">The selected thermos.</param>
        /// <param name="settingsMode">The settings mode.</param>
        void CheckThermocyclerPressurization(ThermoListPoco selectedThermos, SettingsMode settingsMode);

        /// <summary>
        /// Checks the thermocycler pressure holding.
        /// </summary>
        /// <param name="selectedThermos">The selected thermos.</param>
        /// <param name="settingsMode">The settings mode.</param>
        void CheckThermocyclerPressureHolding(ThermoListPoco selectedThermos, SettingsMode settingsMode);
        #endregion

        #region Temperature Manufacturing

        /// <summary>
        /// Calibrates the TC.
        /// </summary>
        /// <param name="selectedThermos">The selected thermos.</param>
        void CalibrateTemperatureCompensation(ThermoListPoco selectedThermos);

        /// <summary>
        /// Checks the tc.
        /// </summary>
        /// <param name="selectedThermos">The selected thermos.</param>
        void CheckTemperatureCompensation(ThermoListPoco selectedThermos);

        /// <summary>
        /// Checks the bimetal safety.
        /// </summary>
        /// <param name="selectedThermos">The selected thermos.</param>
        void CheckBimetalSafety(ThermoListPoco selectedThermos);

        #endregion

        #region Technical Manufacturing

        /// <summary>
        /// Sets the manufacturing parameter.
        /// </summary>
        /// <param name="paramName">Name of the parameter.</param>
        /// <param name="paramValue">The parameter value.</param>
        void SetManufacturingParameter(StringPoco paramName, StringPoco paramValue);

        /// <summary>
        /// Gets the manufacturing parameter.
        /// </summary>
        /// <param name="paramPoco">The parameter poco.</param>
        /// <returns></returns>
        string GetManufacturingParameter(string paramPoco);

        /// <summary>
        /// Exports the thermocycler parameters.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <param name="TCId">The TC identifier.</param>
        void ExportThermocyclerParameters(string filename, string TCId);

        /// <summary>
        /// Imports the thermocycler parameters.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <param name="TCId">The TC identifier.</param>
        void ImportThermocyclerParameters(string filename, string TCId);

        #endregion

        /// <summary>
        /// Cancels the current action.
        /// </summary>
        void CancelCurrentAction();
        #endregion
    }
}
