using System;
using CommonDataEnumTypes;
using CommunicationPocos;
using GalvoTro.Communication.Grpc.Shared;

namespace CommunicationInterfaces
{
    /// <summary>
    /// Contract for the thermocyclers, addressed by ThermoID. PID loops are selected by a char, and
    /// temperature offsets can be read, saved, imported, exported and reset.
    /// </summary>
    public interface IThermoCommunication : ICommunicationModule
    {
        #region Commands        
        /// <summary>
        /// Returns a snapshot of the given thermocycler.
        /// </summary>
        public ThermoPoco GetProperties(ThermoID thermo);
        /// <summary>
        /// Initializes the given thermocycler.
        /// </summary>
        public void Initialize(ThermoID thermo);
        /// <summary>
        /// Returns the version string of the given thermocycler.
        /// </summary>
        public string GetVersion(ThermoID thermo);
        /// <summary>
        /// Refreshes the state of all thermocyclers; it takes no ThermoID.
        /// </summary>
        public void UpdateStatesThermo();

        /// <summary>
        /// Get PID status from board
        /// </summary>
        public PIDPoco GetPIDStatus(ThermoID thermo, char pid);

        /// <summary>
        /// Set Temperature
        /// </summary>
        public void SetTemperature(ThermoID thermo, char pid, float temperature);

        /// <summary>
        /// Active or Deactive Pid
        /// </summary>
        public void SetPIDRegulation(ThermoID thermo, char pid, Boolean activation);

        /// <summary>
        /// Activate or deactivate Fan.
        /// </summary>
        public void ActivateFan(ThermoID thermo, Boolean activate);

        /// <summary>
        /// Get Fan status
        /// </summary>
        public FanStatus GetFanStatus(ThermoID thermo);

        /// <summary>
        /// Get heatsink temperature
        /// </summary>
        public float GetHeatsinkTemperature(ThermoID thermo);

        /// <summary>
        /// Get LidLock statuses
        /// </summary>
        public LidLockUnlockPoco GetLidLockStatuses(ThermoID thermo);

        #region Event
        /// <summary>
        /// Property Changed
        /// </summary>
        public void PropertyChanged(ThermoPoco thermoPoco);

        /// <summary>
        /// Event used to notify a property change
        /// </summary>
        public event Action<ThermoPoco> OnPropertyChanged;

        #endregion

        /// <summary>
        /// Returns the updated status of a command on the given thermocycler; this takes a
        /// ThermoID, unlike the other status checks.
        /// </summary>
        public RoboticCmdPoco CheckThermoCmdStatus(RoboticCmdPoco roboticCmd, ThermoID thermo);

        #endregion

        #region Offsets

        /// <summary>
        /// Get temperature offset
        /// </summary>
        public OffsetTCPoco GetOffsetsTemperature(ThermoID thermo);
        /// <summary>
        /// Saves the temperature offsets for the given thermocycler.
        /// </summary>
        public void SaveOffsetsTemperature(ThermoID thermo, OffsetTCPoco offsets);

        /// <summary>
        /// Import the tc calibration file
        /// </summary>
        /// <param name="filename">file to import</param>
        public void ImportOffsetsTemperature(ThermoID thermoID, StringPoco filename);

        /// <summary>
        /// Export the TC calibration file
        /// </summary>
        public void ExportOffsetsTemperature(ThermoID thermoID, OffsetTCPoco offsets, StringPoco filename);

        /// <summary>
        /// Reset thermo temperature offsets
        /// </summary>
        public void ResetOffsetsTemperature(ThermoID thermo);

        #endregion
    }
}
