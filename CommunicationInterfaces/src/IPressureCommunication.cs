using CommonDataEnumTypes;
using CommunicationPocos;
using GalvoTro.Communication.Grpc.Shared;
using System;

namespace CommunicationInterfaces
{
    /// <summary>
    /// Contract for tank and thermocycler pressure, lid locks and fans. Pressures are read in mBar
    /// as floats, while setpoints are given as UInt16 and read back as UInt32.
    /// </summary>
    public interface IPressureCommunication : ICommunicationModule
    {
        #region Commands        
        /// <summary>
        /// Returns a snapshot of the pressure module.
        /// </summary>
        public PressurePoco GetProperties();
        /// <summary>
        /// Initializes the pressure module.
        /// </summary>
        public void Initialize();

        /// <summary>
        /// set Regulation Tank
        /// </summary>
        public void SetRegulationTank(Boolean activation, UInt16 pressure);

        /// <summary>
        /// Get Regulation Tank Status
        /// </summary>
        public Boolean GetRegulationTankState();

        /// <summary>
        /// set regulation Thermocycler
        /// </summary>
        public void SetRegulationThermocycler(ThermoID thermo,
                                              Boolean activation,
                                              UInt16 pressure,
                                              float slope);

        /// <summary>
        /// Stop regulation Thermocyler
        /// </summary>
        public void StopRegulationThermocycler(ThermoID thermo);

        /// <summary>
        /// Get Regulation state
        /// </summary>
        public bool GetRegulationThermocyclerState(ThermoID thermo);

        /// <summary>
        /// retrieve pressures
        /// </summary>
        public void GetPressures();

        /// <summary>
        /// Get tank pressure in mBar
        /// </summary>
        public float ReadPressureTank();

        /// <summary>
        /// Get thermo pressure in mBar
        /// </summary>
        public float ReadPressureThermocycler(ThermoID thermo);

        /// <summary>
        /// Read the current value of thermo setpoint.
        /// </summary>
        public UInt32 ReadPressureSetpoint(ThermoID thermo);

        /// <summary>
        /// Lock thermocyler lid
        /// </summary>
        public RoboticCmdPoco ThermocyclerLidLock(ThermoID thermo, Boolean lck, CallingMode mode);

        /// <summary>
        /// Get the thermocycler lid lock duration
        /// </summary>
        public Int32 GetLidLockDuration(ThermoID thermo);

        /// <summary>
        /// Get the thermocycler electrovalve
        /// </summary>
        public bool? GetElectrovalveThermocycler(CommonDataEnumTypes.ThermoID thermo);

        /// <summary>
        /// Return the pressure valves configuration of the thermocycler
        /// </summary>
        /// <param name="thermo">thermocyler id</param>
        /// <returns>the list of valves connected to the thermocycler</returns>
        public PressureValvesPoco GetPressureValveConfiguration(ThermoID thermo);

        /// <summary>
        /// copy the thermo configuration present in parameters to the board eeprom
        /// </summary>
        public void CopyPressureValveConfigurationToBoard(ThermoID thermo);

        /// <summary>
        /// copy the thermo configuration from board eeprom to parameters
        /// </summary>
        public void CopyPressureValveConfigurationToParameters(ThermoID thermo);

        /// <summary>
        /// Read the thermocycler pressure error
        /// if true the thermocycler pressure is unstable
        /// if false the Print head pressure is correct
        /// </summary>
        public bool ReadThermoPressureError(ThermoID thermo);

        #region Event
        /// <summary>
        /// Property Changed
        /// </summary>
        public void PropertyChanged(PressurePoco pressurePoco);

        /// <summary>
        /// Event used to notify a property change
        /// </summary>
        public event Action<PressurePoco> OnPropertyChanged;

        #endregion

        /// <summary>
        /// Returns the updated status of a pressure command, such as a lid lock, that was started
        /// earlier.
        /// </summary>
        public RoboticCmdPoco CheckPressureCmdStatus(RoboticCmdPoco roboticCmd);
        #endregion

        #region pressure
        /// <summary>
        /// check if tankIs in pressure regulation
        /// </summary>
        /// <returns>true if in regulation</returns>
        public Boolean IsTankInPressureRegulationRegulated();

        /// <summary>
        /// Check if tank pressure is in regulation
        /// </summary>
        public bool IsTankInPressureRegulation();

        /// <summary>
        /// Check if thermo is in pressure regulation
        /// </summary>
        /// <returns>true in regulation</returns>
        public bool IsThermoInRegulation(ThermoID thermo);

        /// <summary>
        /// Check if thermo is in pressure regulation regulated
        /// </summary>
        public bool IsThermoInRegulationRegulated(ThermoID thermo);
        #endregion

        #region temperature
        /// <summary>
        /// Retrieve the temperature of the current mBoard inlet
        /// </summary>
        public void GetInOutTemperatures();

        /// <summary>
        /// Retrive the temperature inside maniflod board
        /// </summary>
        public float ReadInternalTemperature();

        /// <summary>
        /// Activate the fans
        /// </summary>
        public void SetGeneralFanActivation(bool activation);
        #endregion
    }
}
