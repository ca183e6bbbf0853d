using CommonData.EnumTypes;
using CommonDataEnumTypes;
using CommunicationPocos;
using System;
using System.Collections.Generic;
using CommonData.Managers.XMLParser;
using CommonData.Data;
using Robotic.RoboticCommand;
using Robotic.Robot;
using CommonException;
using Robotic.BoardCommunication;
using Robotic.Pressure;
using Robotic.Thermocycler;
using Robotic.Optical;
using Robotic.IMF;
using Robotic.Loading;
using Robotic.Door;

namespace Robotic
{
    /// <summary>
    /// Interface for general features of the instrument
    /// Not a part of a specific module
    /// </summary>
    public interface IGlobalInstrument
    {
        /// <summary>
        /// Event raised when instrument state changes from Idle, Ready, Busy, Fault
        /// </summary>
        event Action<InstrumentState> InstrumentStateChanged;

        /// <summary>
        /// Event raised when instrument mode changed from User/Maintenance/Initialization/FactoryInitialization
        /// </summary>
        event Action<InstrumentMode> InstrumentModeChanged;

        /// <summary>
        /// Event raised when shutdown state changes from ReadyForShutdown to NoShutdown and vice-versa
        /// </summary>
        event Action<ShutdownState> ShutdownStateChanged;

        /// <summary>
        /// Event raised when the instrument serial number change
        /// </summary>
        event Action<string> SerialNumberChanged;

        /// <summary>
        /// Event raised for RoboticPoco Notification
        /// </summary>
        event Action<RoboticPoco> ThermocyclingStatusChanged;

        /// <summary>
        /// Event raised for exception
        /// </summary>
        event Action<ExceptionPoco> ExceptionOccured;

        /// <summary>
        /// Event raised for exception
        /// </summary>
        event Action<IManagedException> ManagedExceptionOccured;

        /// <summary>
        /// Event raised for focus points calculated with Autofocus
        /// </summary>
        event Action<float, float, int> NewFocusPointCalculated;

        /// <summary>
        /// Event raised before launching the initialization of many modules - used to pass the parameters status from the instrument to the user interface
        /// </summary>
        event Action BeforeRoboticInitializationInUserMode;

        /// <summary>
        /// Event raised after initialization of Robotic in UserMode
        /// </summary>
        event Action AfterRoboticInitializationInUserMode;

        /// <summary>
        /// Event raised after launching the prepare for shutdown of many modules - used to pass the shutdown ready status from the instrument to the user interface
        /// </summary>
        event Action AfterRoboticPrepareForShutdown;

        /// <summary>
        /// Event raised when notify state of amplification steps
        /// </summary>
        event Action<(ThermoID thermoId, HeatingPlateID HeatingPId, bool started, bool finished)> NotifyStateHeatingPlateAmplification;

        /// <summary>
        /// Event raised when logs files are purged
        /// </summary>
        event Action<DateTime> OnLogsPurge;

        /// <summary>
        /// Event raised to notify interface that the StopAll method is called
        /// </summary>
        event EventHandler StopAllRequested;

        /// <summary>
        /// Gets the last mode instrument have been in
        /// </summary>
        InstrumentMode InstrumentMode { get; }

        /// <summary>
        /// Gets a reference to the instrument state
        /// </summary>
        InstrumentState InstrumentState { get; }

        /// <summary>
        /// Gets instrument Type
        /// </summary>
        InstrumentType InstrumentType { get; }

        /// <summary>
        /// Gets a reference to the state enabling shutdown
        /// </summary>
        ShutdownState ShutdownState { get; }

        /// <summary>
        /// Gets the serial number of the instrument
        /// </summary>
        string SerialNumber { get; }

        /// <summary>
        /// Gets the boolean to know if the instrument is ready for execute thermocyclings
        /// </summary>
        bool IsReadyForThermocycling { get; }

        /// <summary>
        /// Gets the boolean to know if the instrument is ready for scanning
        /// </summary>
        bool IsReadyForScanning { get; }

        /// <summary>
        /// Gets a value indicating whether the instrument is available for thermocycling (for GUI interaction)
        /// </summary>
        bool AvailableForThermocycling { get; set; }

        /// <summary>
        /// Gets a value indicating whether the instrument is available for scanning (for GUI interaction)
        /// </summary>
        bool AvailableForScanning { get; set; }

        /// <summary>
        /// Gets the step used to preheat before the pressure program [55°C, 5s] if enabled
        /// </summary>
        Step AmplificationExtraStep { get; }

        /// <summary>
        /// Gets the Robot module
        /// </summary>
        IRobot Robot { get; }

        /// <summary>
        /// Gets the pressure module
        /// </summary>
        IPressure Pressure { get; }

        /// <summary>
        /// Gets the thermocycler factory module
        /// </summary>
        IThermoFactory ThermoFactory { get; }

        /// <summary>
        /// Gets the borad driver factory module
        /// </summary>
        IBoardDriverFactory BoardDriverFactory { get; }

        /// <summary>
        /// Gets the thermocycler 1 module
        /// </summary>
        IThermo Thermo1 { get; }

        /// <summary>
        /// Gets the thermocycler 2 module
        /// </summary>
        IThermo Thermo2 { get; }

        /// <summary>
        /// Gets the Optical control module
        /// </summary>
        IOpticalModule Optical { get; }

        /// <summary>
        /// Gets the LedsBlock module
        /// </summary>
        ILedsBlock LedsBlock { get; }

        /// <summary>
        /// Gets the Loading module
        /// </summary>
        ILoading Loading { get; }

        /// <summary>
        /// Gets the Door module
        /// </summary>
        IDoor Door { get; }

        /// <summary>
        /// Gets the IMF module
        /// </summary>
        IIMF Imf { get; }

        /// <summary>
        /// Gets or sets the thermocycling status of the TC1 thermocycler
        /// </summary>
        ThermocyclingStatus TC1thermocyclingStatus { get; set; }

        /// <summary>
        /// Gets or sets the thermocycling status of the TC2 thermocycler
        /// </summary>
        ThermocyclingStatus TC2thermocyclingStatus { get; set; }

        /// <summary>
        /// Gets the last thermocycler launched
        /// </summary>
        ThermoID? LastThermocyclerLaunched { get; }

        /// <summary>
        /// Gets or sets the license properties
        /// </summary>
        LicenseInfo License { get; set; }

        /// <summary>
        /// Set the last thermocycler launched
        /// </summary>
        /// <param name="thermoID">The thermocylcler ID</param>
        void SetLastThermocyclerLaunched(ThermoID thermoID);

        /// <summary>
        /// Activate all monitoring
        /// </summary>
        void ActivateMonitoring();

        /// <summary>
        /// Set thermocycling program with RoboticPoco
        /// </summary>
        /// <param name="roboticPoco">The robotic poco</param>
        void SetThermocyclePrograms(RoboticPoco roboticPoco);

        /// <summary>
        /// Update managed heating plate from chips location in case of No Amplification
        /// </summary>
        /// <param name="roboticPoco">The robotic poco</param>
        /// <param name="chipOnHeatingPlate">Chips on heating plate</param>
        void UpdateManagedHeatingPlateFromChipsLocationInCaseOfNoAmplification(RoboticPoco roboticPoco, bool[] chipOnHeatingPlate);

        /// <summary>
        /// Start pre heating for pressure program
        /// </summary>
        /// <param name="jobStep">The current job step</param>
        /// <param name="thermoID">The thermo ID</param>
        void StartPreHeatingForPressureProgram(JobStep jobStep, ThermoID thermoID);

        /// <summary>
        /// Send and start the pressure program for one particular thermocycler 
        /// </summary>
        /// <param name="jobStep">The current job step</param>
        /// <param name="thermoID">The thermo ID</param>
        void SendAndStartPressureProgram(JobStep jobStep, ThermoID thermoID);

        /// <summary>
        /// Send and start the cycling program for one particular thermocycler 
        /// </summary>
        /// <param name="thermoID">The thermo ID</param>
        void SendAndStartAmplificationProgram(ThermoID thermoID);

        /// <summary>
        /// Get managed heating plates
        /// </summary>
        /// <param name="thermoID">The thermo ID</param>
        /// <returns>List of plate enable</returns>
        List<bool> GetManagedHeatingPlates(ThermoID thermoID);

        /// <summary>
        /// Clear the thermal fuse fault flag
        /// </summary>
        /// <param name="thermoID">The thermo ID</param>
        void ClearThermalFuseFault(ThermoID thermoID);

        /// <summary>
        /// Clear the power supply fault flag
        /// </summary>
        /// <param name="thermoID">The thermo ID</param>
        void ClearPowerSupplyFault(ThermoID thermoID);

        /// <summary>
        /// Check heating plates
        /// </summary>
        /// <param name="jobStep">The current job step</param>
        /// <param name="thermoID">The thermo ID</param>
        /// <returns>True if all good</returns>
        bool CheckHeatingPlates(JobStep jobStep, ThermoID thermoID);

        /// <summary>
        /// Check pressure regulation
        /// </summary>
        /// <param name="jobStep">The current job step</param>
        /// <param name="thermoID">The thermo ID</param>
        /// <returns>True if pressure is stable</returns>
        bool CheckPressureRegulation(JobStep jobStep, ThermoID thermoID);

        /// <summary>
        /// Check thermocycle status
        /// </summary>
        /// <param name="jobStep">The current job step</param>
        /// <param name="thermoID">The thermo ID</param>
        /// <returns>True if all good</returns>
        bool CheckThermocycleStatus(JobStep jobStep, ThermoID thermoID);

        /// <summary>
        /// Gets the amplification steps status
        /// </summary>
        /// <param name="thermoID">The thermocycler ID</param>
        /// <returns>Two list containing start and end step index</returns>
        (List<ushort> startStepIndexes, List<ushort> endStepIndexes) GetAmplificationStepsStatus(ThermoID thermoID);

        /// <summary>
        /// Gets the left duration of the current cycling program in seconds
        /// </summary>
        /// <param name="thermoID">The thermocycler ID</param>
        /// <returns>Duration in seconds</returns>
        double GetGlobalCycleDurationLeft(ThermoID thermoID);

        /// <summary>
        /// Start thermo cycle service
        /// </summary>
        /// <param name="roboticPoco">The robotic poco</param>
        void StartThermoCycleService(RoboticPoco roboticPoco);

        /// <summary>
        /// Stop the regulation of all heating plates and pressure
        /// </summary>
        /// <param name="thermoID">The thermo ID</param>
        void StopThermocyclerRegulation(ThermoID thermoID);

        /// <summary>
        /// Stop the regulation of specified heating plate
        /// </summary>
        /// <param name="HP">The heating plate regulation to stop</param>
        /// <param name="thermoID">The thermo ID</param>
        void StopHeatingPlateRegulation(HeatingPlateID HP, ThermoID thermoID);

        /// <summary>
        /// Launch thermo cycle service
        /// </summary>
        /// <param name="roboticPoco">The robotic poco</param>
        void LaunchThermoCycleService(RoboticPoco roboticPoco);

        /// <summary>
        /// Sets the thermocycling status
        /// </summary>
        /// <param name="thermoID">The thermoID</param>
        /// <param name="jobStep">The current job step</param>
        void SetThermocyclingStatus(ThermoID thermoID, JobStep jobStep);

        /// <summary>
        /// Initializes the module and all its submodules
        /// Synchronized mode => Wait all initializations are finished
        /// Asynchronized mode => The user must wait the end of initialisations
        /// </summary>
        void Start();

        /// <summary>
        /// Switches between user and maintenance mode
        /// Maintenance mode => Acces to all features even if it can break instrument (need technical knowledge)
        /// User mode => Acces to features which can't break the instrument
        /// </summary>
        void SwitchInstrumentMode();

        /// <summary>
        /// Initialize all modules in synchrone or asynchrone mode 
        /// </summary>
        /// <param name="syncCall">If true we call initialization synchronously</param>
        void InitializeAllModules(bool syncCall = false);

        /// <summary>
        /// Launch initialization to all modules
        /// </summary>
        void StartAll();

        /// <summary>
        /// Launch prepare for shutdown to all modules
        /// </summary>
        void StopAll();

        /// <summary>
        /// Dispose.
        /// </summary>
        void Stop();

        /// <summary>
        /// Stops appropriately the module and dispose module
        /// </summary>
        void StopController();

        /// <summary>
        /// Restart management components after configuration file modification.
        /// </summary>
        void RestartController();

        /// <summary>
        /// Set all Modules in Ready state
        /// </summary>
        void Ready();

        /// <summary>
        /// Notify an exception
        /// </summary>
        /// <param name="exception">The exception</param>
        void NotifyException(Exception exception);

        /// <summary>
        /// Launch test focus on wells set
        /// </summary>
        /// <param name="currentLed">The used LED position in the selector</param>
        /// <param name="selectedLed">The selected Led for the calibration</param>
        /// <returns>
        /// The IRoboticCmd
        /// </returns>
        IRoboticCmd LaunchTestZFocus(int currentLed, int selectedLed);

        /// <summary>
        /// Launch zFocus Calibration
        /// </summary>
        /// <returns>The IRoboticCmd</returns>
        IRoboticCmd LaunchAdjustZFocus();

        /// <summary>
        /// Stop the ZFocus sequence and ZStage motor
        /// </summary>
        void StopZFocusSequence();

        /// <summary>
        /// Stop flat field sequence and IMF motor
        /// </summary>
        void StopFlatFieldSequence();

        /// <summary>
        /// Launch flat field calibration
        /// </summary>
        /// <param name="selectedLed">The selected led for calibration or null for all (except calibration LED +P)</param>
        /// <returns>The IRoboticCmd</returns>
        IRoboticCmd LaunchFlatFieldCalibration(FlashLedsID? selectedLed);

        /// <summary>
        /// Flat field progress
        /// </summary>
        event Action<FlatFieldCalibrationProgressPoco> FlatFieldCalibrationProgress;

        /// <summary>
        /// Flat field new correction
        /// </summary>
        event Action<FlatFieldNewCorrectionPoco> FlatFieldCalibrationNewCorrection;

        /// <summary>
        /// Launch ratio measurement
        /// </summary>
        /// <returns>The IRoboticCmd</returns>
        IRoboticCmd LaunchRatioMeasurement();

        /// <summary>
        /// Prepare all modules of the instrument for shutdown
        /// Shutdown commands if it exists
        /// fnReadyForShutdown event is raised to notify the UI that all commands have been sent 
        /// </summary>
        /// <param name="openDoor">True to also open the door</param>
        void PrepareForShutdown(bool openDoor);

        /// <summary>
        /// Sets the new serial number
        /// Serial format is like following : SwarmSerialNumber_1.0.0_Share
        /// </summary>
        /// <param name="serialNumber">Instrument Serial number</param>
        void SetSerialNumber(string serialNumber);

        /// <summary>
        /// Opens the door
        /// </summary>
        void OpenDoor();

        /// <summary>
        /// Gets the door properties
        /// </summary>
        /// <returns>The door poco</returns>
        DoorPoco GetDoorProperties();

        /// <summary>
        /// Purges the logs file according to a given retention duration in days
        /// </summary>
        void PurgeLogFiles();

        /// <summary>
        /// Retrieve all board firmware versions and log them
        /// </summary>
        void RetrieveAllBoardFirmwareVersions();

        /// <summary>
        /// Retrieve the instrument mode and log it
        /// </summary>
        void RetrieveInstrumentMode();

        /// <summary>
        ///  Returns a bool indicating whether all submodules are in ready state.
        /// </summary>
        bool AreAllModulesReady();

        /// <summary>
        /// Gets the current disabled thermocycler (usually null but could get thermo 1 or 2)
        /// </summary>
        ThermoID? GetCurrentDisabledThermocycler();

        /// <summary>
        /// Gets the disabled thermocycler read from the db that was known at the last initialization
        /// </summary>
        ThermoID? GetDisabledThermocyclerFromDB();

        /// <summary>
        /// Sets the disabled thermocycler
        /// </summary>
        /// <param name="thermoID">The thermocycler ID</param>
        void SetDisabledThermocycler(ThermoID? thermoID);

        /// <summary>
        /// Check disabled electronic board in the current configuration and in the db
        /// </summary>
        void CheckDisabledElectronicBoards();

        /// <summary>
        /// Check if the parameters file is loaded
        /// </summary>
        void CheckParametersFileLoaded();

        /// <summary>
        /// Check license file
        /// </summary>
        void CheckLicenseFile();

        /// <summary>
        /// Gets a bool indicating whether StopController is called
        /// </summary>
        bool StopControllerAsked { get; }

    }
}
