namespace CommunicationInterfaces
{
    using CommunicationPocos;
    using CommonDataEnumTypes;
    using GalvoTro.Communication.Grpc.Shared;
    using System;

    /// <summary>
    /// Instrument-wide contract covering the controller lifecycle, modes, shutdown, door,
    /// thermocycling service, focus and flat-field calibration, and licensing. Long sequences
    /// return a RoboticCmdPoco to poll; state changes are pushed through the events declared below.
    /// </summary>
    public interface IGlobalInstrumentCommunication : ICommunicationModule
    {
        /// <summary>
        /// Restart the Controller
        /// </summary>
        public void RestartController();

        /// <summary>
        /// Stop the Controller
        /// </summary>
        public void StopController();

        /// <summary>
        /// Switch the current instrument mode
        /// </summary>
        public void SwitchInstrumentMode();

        /// <summary>
        /// Initialize all modules
        /// </summary>
        public void InitializeAllModules();
        /// <summary>
        ///  Start all modules
        /// </summary>
        public void StartAll();
        /// <summary>
        /// Stop all modules
        /// </summary>
        public void StopAll();

        /// <summary>
        /// Prepare the shutdown sequence
        /// </summary>
        /// <param name="openDoor">If the door has to be opened in the end of the shutdown sequence </param>
        public void PrepareShutdown(bool openDoor);

        /// <summary>
        /// Get the current instrument mode
        /// </summary>
        public InstrumentMode InstrumentMode();

        /// <summary>
        /// Get the current instrument state
        /// </summary>
        public InstrumentState InstrumentState();

        /// <summary>
        /// Get the current shutdown state
        /// </summary>
        public ShutdownState ShutdownState();

        /// <summary>
        /// Get the serial number of Robotic
        /// </summary>
        /// <returns>the serial number</returns>
        public string GetSerialNumber();

        /// <summary>
        /// save the serial number  in Robotic board
        /// </summary>
        public void SetSerialNumber(InstrumentPoco robotic);

        /// <summary>
        /// Save disabled thermocycler in parameters
        /// </summary>
        public void SetDisabledThermocycler(InstrumentPoco instrumentPoco);

        /// <summary>
        /// read disabled thermocycler from parameters
        /// </summary>
        public InstrumentPoco GetDisabledThermocycler();

        /// <summary>
        /// Opens the instrument door. The resulting door state is read back with GetDoorProperties.
        /// </summary>
        public void OpenDoor();

        /// <summary>
        /// Returns the current door state and properties.
        /// </summary>
        public DoorPoco GetDoorProperties();

        /// <summary>
        /// start the instrument in a mode thermocyling while the client retrieve the instrument
        /// </summary>
        public void StartThermoCycleService(RoboticPoco roboticPoco);

        /// <summary>
        /// Stop thermocycler cycling
        /// </summary>
        public void StopThermoCycle(RoboticPoco roboticPoco);

        /// <summary>
        /// Test chamber focus
        /// </summary>
        /// <returns>A handler to the test to check the result</returns>
        public RoboticCmdPoco LaunchTestZFocus(Int32 currentLed, Int32 selectedLed);

        /// <summary>
        /// Stop focus algorithm 
        /// </summary>
        public void StopFocusSequence();

        /// <summary>
        /// Stop flatfield algorithm 
        /// </summary>
        public void StopFlatFieldSequence();

        /// <summary>
        /// Adjust the Z global focus
        /// </summary>
        /// <returns>A handler to the test to check the result</returns>
        public RoboticCmdPoco LaunchAdjustZFocus();

        /// <summary>
        /// Launch the flatfield calibration
        /// </summary>
        public RoboticCmdPoco LaunchFlatFieldCalibration(Int32 selectedLed);

        /// <summary>
        /// Get info license
        /// </summary>
        /// <returns>The license information</returns>
        public LicensePoco GetLicenseInfo();

        #region Events
        /// <summary>
        /// Raised repeatedly while the flat-field calibration started by LaunchFlatFieldCalibration
        /// is running.
        /// </summary>
        public event Action<FlatFieldCalibrationProgressPoco> FlatFieldCalibrationProgress;
        /// <summary>
        /// Raised when the flat-field calibration has produced a new correction.
        /// </summary>
        public event Action<FlatFieldNewCorrectionPoco> FlatFieldNewCorrection;


        /// <summary>
        ///  raise when anew focus point is calculated
        /// </summary>
        public event Action<ZFocusPoco> NewFocusPointCalculated;

        /// <summary>
        /// Ratio measurement
        /// </summary>
        public RoboticCmdPoco LaunchRatioMeasurement();
        /// <summary>
        /// Returns the progress of the thermocycler programs during amplification.
        /// </summary>
        public TCProgramsProgressPoco GetAmplificationProgress();


        /// <summary>
        /// event notify that the instrument state changed
        /// </summary>
        public event Action<InstrumentPoco> InstrumentStateChanged;

        /// <summary>
        /// event notify that the instrument mode changed
        /// </summary>
        public event Action<InstrumentPoco> InstrumentModeChanged;

        /// <summary>
        /// notify that the shutdown state has changed
        /// </summary>
        public event Action<InstrumentPoco> ShutdownStateChanged;

        /// <summary>
        /// notify that the serial number has changed
        /// </summary>
        public event Action<InstrumentPoco> SerialNumberChanged;

        /// <summary>
        /// Raised when thermocycling started or stopped through StartThermoCycleService or
        /// StopThermoCycle changes status.
        /// </summary>
        public event Action<RoboticPoco> ThermocyclingStatusChanged;

        /// <summary>
        /// raise if an exception occured
        /// </summary>
        public event Action<ExceptionPoco> ExceptionOccured;
        #endregion
    }
}
