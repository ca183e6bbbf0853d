using CommonData.Managers.XMLParser;
using Robotic.BoardCommunication;
using CommonDataEnumTypes;
using Robotic.RoboticCommand;
using System.ComponentModel;
using CommonException;

namespace Robotic.Pressure
{
    /// <summary>
    /// Contract for the pressure module: tank and thermocycler regulation, lid locks, cycle
    /// programming and monitoring.
    /// </summary>
    public interface IPressure : IModuleBase,INotifyPropertyChanged
    {
        /// <summary>
        /// Cycle programme used by SendCycleSteps and SendLaunchCycle.
        /// </summary>
        PressureCycle Pressurecycle { get; set; }

        /// <summary>
        /// Event Raised when exeption occurs
        /// </summary>
        event Action<IManagedException> ManagedExceptionOccured;

        /// <summary>
        /// Board link used for every pressure command. It is injected by the owner.
        /// </summary>
        IBoardDriver PressureBoardDriver { get; set; }
        /// <summary>
        /// Submodule that checks pressure, pump time, calibration and internal temperature.
        /// </summary>
        IPressureCheck PressureCheck { get; set; }
        /// <summary>
        /// Tells whether the pressure board is reachable.
        /// </summary>
        bool IsBoardConnected { get; set; }
        /// <summary>
        /// Min Water Tank pressure read from Parameters
        /// </summary>
        public ushort MinPressureTank { get; }
        /// <summary>
        /// Max Water Tank pressure read from Parameters
        /// </summary>        
        public ushort MaxPressureTank { get;}
        /// <summary>
        /// Default Water Tank pressure read from Parameters
        /// </summary>
        public ushort DefaultPressureTank { get;}
        /// <summary>
        /// Max Thermo pressure read from Parameters
        /// </summary>
        public ushort MaxPressureThermocycler { get;}
        /// <summary>
        /// Default Thermo pressure read from Parameters
        /// </summary>
        public ushort DefaultPressureThermocycler { get;}
        /// <summary>
        /// Default Thermo Slope (Drive) read from Parameters
        /// </summary>
        public float DefaultSlopeThermocycler { get;}
        /// <summary>
        /// The very first time without movements we are not reading lift sensor and times are variable on an already closed lid
        /// </summary>
        public int LidLockTimeoutAfterSendCde { get; }
        /// <summary>
        /// Thermo1 Lid Lock Duration Read from Parameters
        /// </summary>
        public int TC1LidLockDuration { get; }
        /// <summary>
        /// Thermo2 Lid Lock Duration Read from Parameters
        /// </summary>
        public int TC2LidLockDuration { get; }
        /// <summary>
        /// Start monitoring on pump operation time, pressure level, pressure error on Tank and Thermos, Internal Temperature
        /// </summary>
        void StartPressureMonitoring();
        /// <summary>
        /// Stop monitoring on pump operation time, pressure level, pressure error on Tank and Thermos
        /// </summary>
        void StopPressureMonitoring();
        /// <summary>
        /// Start monitoring on Internal Temperature
        /// </summary>
        public void StartInternalTemperatureMonitoring();
        /// <summary>
        /// Stop monitoring on Internal Temperature
        /// </summary>
        public void StopInternalTemperatureMonitoring();

        /// <summary>
        /// Stop any thermocycler pressure regulation.
        /// </summary>
        void StopAnyThermoRegulations();

        /// <summary>
        /// Set pressure regulation on water tank
        /// </summary>
        /// <param name="activation">Regulation's activation</param>
        /// <param name="pressure">Targeted pressure in mmHg</param>

        void SetRegulationTank(bool activation, ushort pressure);
        /// <summary>
        /// Gets the regulation state of the water tank (activated/deactivated).
        /// </summary>
        /// <returns>
        /// The regulation active state
        /// </returns>
        bool GetRegulationTankState();
        /// <summary>
        /// Set pump operation timeout duration on board, pressure setpoints on Tank and Thermocyler and drag overshoot.
        /// </summary>
        /// <param name="pressureTank">Targeted pressure in mmHg</param>
        /// <param name="pressureThermo">Targeted pressure in mmHg</param>
        /// <param name="timeout">Timeout duration for pump operation in seconds</param>
        /// <param name="dragOvershoot">Drag overshoot percentage of pressure regulation</param>
        void SetParameters (ushort pressureTank, ushort pressureThermo, int timeout, ushort dragOvershoot);

        /// <summary>
        /// Set Max authorized pressure value in pressure checking function
        /// </summary>
        /// <param name="pressureTank">Targeted pressure in mmHg</param>
        /// <param name="pressureThermo">Targeted pressure in mmHg</param>
        void SetPressureLimits(ushort pressureTank, ushort pressureThermo);
        /// <summary>
        /// Sets the thermocycler calibration.
        /// </summary>
        /// <param name="thermo">The thermocycler number to apply calibration</param>
        /// <param name="slopeADC">The slope about the linear adc conversion function.</param>
        /// <param name="offsetADC">The offset about the linear adc conversion function.</param>
        /// <param name="DAC10V">The dac value corresponding to 100% drive.</param>
        void SetThermocyclerCalibrationBoard(CommonDataEnumTypes.ThermoID thermo, float slopeADC, float offsetADC, ushort DAC10V);

        /// <summary>
        /// Sets the thermocycler calibration in parameters
        /// </summary>
        /// <param name="thermo">The thermocycler number to apply calibration</param>
        /// <param name="slopeADC">The slope about the linear adc conversion function.</param>
        /// <param name="offsetADC">The offset about the linear adc conversion function.</param>
        /// <param name="DAC10V">The dac value corresponding to 100% drive.</param>
        void SetThermocyclerCalibrationParameters(CommonDataEnumTypes.ThermoID thermo, float slopeADC, float offsetADC, ushort DAC10V);
        /// <summary>
        /// Gets the thermocycler calibration from board
        /// </summary>
        /// <param name="thermo">The thermocycler number</param>
        void GetThermocyclerCalibrationFromBoard(CommonDataEnumTypes.ThermoID thermo);
        /// <summary>
        /// Reads the thermocycler adc slope.
        /// </summary>
        /// <param name="thermo">The thermocycler number</param>
        float ReadThermocyclerADCSlope(CommonDataEnumTypes.ThermoID thermo);

        /// <summary>
        /// Reads the thermocycler adc offset.
        /// </summary>
        /// <param name="thermo">The thermocycler number</param>
        float ReadThermocyclerADCOffset(CommonDataEnumTypes.ThermoID thermo);

        /// <summary>
        /// Reads the thermocycler DAC10V.
        /// </summary>
        /// <param name="thermo">The thermocycler number</param>
        ushort ReadThermocyclerDAC10V(CommonDataEnumTypes.ThermoID thermo);
        /// <summary>
        /// Gets the thermocycler calibration from parameters.
        /// </summary>
        /// <param name="thermo">The thermocycler number</param>
        (float SlopeADC, float OffsetADC, ushort DAC10V) GetThermocyclerCalibrationFromParameters(CommonDataEnumTypes.ThermoID thermo);

        /// <summary>
        /// Reads the current pressure information (setup point) as slope, offset and drag overshoot.
        /// </summary>
        void GetPressuresInformationFromBoard();

        /// <summary>
        /// Reads the tank pressure.
        /// </summary>
        float ReadPressureTank();

        /// <summary>
        /// Reads the thermocycler
        /// </summary>
        /// <param name="thermo">The thermocycler to read</param>
        float ReadPressureThermocycler(CommonDataEnumTypes.ThermoID thermo);

        /// <summary>
        /// Determines whether the selected thermocycler is on pressure error.
        /// Lock not in position and Pressure too low after timeout in pressure regulation : pump is started and no pressure level are reached 
        /// after a specified timeout
        /// </summary>
        /// <param name="thermo">The thermocycler ID</param>
        bool ReadThermoPressureError(CommonDataEnumTypes.ThermoID thermo);

        /// <summary>
        /// Determines whether [is pump operation time out].
        /// </summary>
        bool ReadPumpOperationTimeout();

        /// <summary>
        /// Sets the regulation of the target pressure for the selected thermocycler.
        /// </summary>
        /// <param name="thermo">The thermocycler number</param>
        /// <param name="activation">State of the regulation</param>
        /// <param name="pressure">Targeted pressure in mmHg</param>
        /// <param name="slope">Drive specified.</param>
        void SetRegulationThermocycler(CommonDataEnumTypes.ThermoID thermo, bool activation, ushort pressure, float slope);

        /// <summary>
        /// Stops the regulation of pressure for the selected thermocycler.
        /// </summary>
        /// <param name="thermo">The thermocycler number</param>
        void StopRegulationThermocycler (CommonDataEnumTypes.ThermoID thermo);

        /// <summary>
        /// Gets the regulation state of a thermocycler (activated/deactivated).
        /// </summary>
        /// <param name="thermo">The thermocycler number</param>
        public void GetRegulationThermocycler(CommonDataEnumTypes.ThermoID thermo);

        /// <summary>
        /// Reads the activation of the pressure regulation for the selected thermocycler.
        /// </summary>
        /// <param name="thermo">The thermocycler number</param>
        bool ReadActivationThermocycler(CommonDataEnumTypes.ThermoID thermo);

        /// <summary>
        /// Gets the last pressure characteristics for the selected thermocycler
        /// </summary>
        /// <param name="thermo">The thermocycler number</param>
        void GetLastPressureSetPointAndSlope(CommonDataEnumTypes.ThermoID thermo,out uint setupPoint,out float slope);

        /// <summary>
        /// Locks/unlocks the selected thermocycler lid.
        /// </summary>
        /// <param name="thermo">The thermocycler number</param>
        /// <param name="lck">True if thermocycler lid should be locked, false if unlocked.</param>
        IRoboticCmd ThermocyclerLidLock(CommonDataEnumTypes.ThermoID thermo, bool lck, CommonDataEnumTypes.CallingMode mode); 

        /// <summary>
        /// Sets the eletrovalve state for the selected thermocycler
        /// </summary>
        /// <param name="thermo">The thermocycler number to set.</param>
        /// <param name="lck">True if thermocycler lid should be locked, false if unlocked.</param>
        void SetEletrovalveThermocycler(CommonDataEnumTypes.ThermoID thermo, bool lck);

        /// <summary>
        /// Gets the electrovalve state for the selected thermocycler
        /// </summary>
        /// <param name="thermo">The thermocycler number</param>

        bool? GetElectrovalveThermocycler(CommonDataEnumTypes.ThermoID thermo);

        /// <summary>
        /// Sets the cycle step N for the selected thermocycler
        /// </summary>
        /// <param name="thermo">The thermocycler number</param>
        /// <param name="cycleStep">The cycle step number</param>
        /// <param name="duration">The step duration in Sec</param>
        /// <param name="pressure">TargetedPressure in mmHg</param>
        /// <param name="slope">Drive specified</param>
        void SetCycleStep(CommonDataEnumTypes.ThermoID thermo, byte cycleStep, ushort duration, ushort pressure, float slope);

        /// <summary>
        /// Launch/Stop the thermocycler's cycle programming
        /// </summary>
        /// <remarks>
        /// Note that the final step will be reach by launching the step cycling only if the step NbIt is put to zero
        /// </remarks>
        /// <param name="thermo">The thermocycler number</param>
        /// <param name="nbit">Step byte  for ciclyng beginnin+end</param>
        /// <param name="idsc">Big section programm will start at this step </param>
        /// <param name="idec">Big section programm will end at this step</param>
        /// <param name="idsb">Small section programm will start at this step</param>
        /// <param name="ideb">Small section programm will end at this step</param>
        /// <param name="activation">Activate/Deactivate cycle programming</param>
        void LaunchCycle(CommonDataEnumTypes.ThermoID thermo, byte nbit,byte idsc, byte idec, byte idsb, byte ideb, bool activation);

        /// <summary>
        /// Retreive cycle status from board
        /// </summary>
        /// <param name="thermo">The thermocycler number</param>
        /// <returns>FlagLaunchCycle,FlagCycling,IsFinaleStep</returns>
        (bool FlagLaunchCycle, bool FlagCycling, byte IsFinaleStep) GetCycleStates(CommonDataEnumTypes.ThermoID thermo);

        /// <summary>
        /// Send all Thermocycler cycle parameters to board.
        /// </summary>
        /// <param name="thermo">The thermocycler number</param>
        void SendCycleSteps(CommonDataEnumTypes.ThermoID thermo);

        /// <summary>
        /// Send Launch cycle command to the board
        /// </summary>
        /// <param name="thermo">The thermocycler number</param>
        ///  <param name="activation">Activate/Deactivate BIG cycle programming</param>
        void SendLaunchCycle(CommonDataEnumTypes.ThermoID thermo, bool activation);

        /// <summary>
        /// Sets the pwm .
        /// </summary>
        /// <param name="pwmValue">The pwm value in % (0-100).</param>
        void SetPWM(byte pwmValue);

        /// <summary>
        /// Sets the general fan activation (for Pressure Pump and Temperature paltiers).
        /// </summary>
        /// <param name="activation">if set to <c>true</c> [activation].</param>
        void SetGeneralFanActivation(bool activation);

        /// <summary>
        /// Function used to wait end of pumping command sent
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="timeout">Maximum timeout to wait for event</param>
        /// <param name="throwException">true : Wait for end of operation / false true : Wait for acknownlegde of command received</param>
        /// <returns></returns>
        IRoboticCmd WaitEndCmd(IRoboticCmd cmd,int timeout, bool throwException=false);

        /// <summary>
        /// Check is pressure is reached for tank
        /// </summary>
        bool IsTankInPressureRegulation();
        /// <summary>
        /// Companion to IsTankInPressureRegulation. This one asks whether the regulated pressure
        /// has been reached, not only whether regulation runs.
        /// </summary>
        bool IsTankInPressureRegulationRegulated();

        /// <summary>
        /// Check is pressure is reached for thermocycler
        /// </summary>
        bool IsThermoInRegulation(CommonDataEnumTypes.ThermoID thermo);
        /// <summary>
        /// The same split applies to each thermocycler.
        /// </summary>
        bool IsThermoInRegulationRegulated(CommonDataEnumTypes.ThermoID thermo);

        /// <summary>
        /// Reads the internal sensor temperature and filters it, and checks it when the end event is received.
        /// </summary>
        public void GetInOutTemperaturesFromBoard();

        /// <summary>
        /// Reads the internal filtered temperature.
        /// </summary>
        float ReadInternalTemperature();

        /// <summary>
        /// Simulation flag of the pressure module
        /// </summary>
        /// <returns> true if the submodule is in simulation, false instead </returns>
        bool PressureModule_Simulation();

        /// <summary>
        /// Reloads pressure limits, defaults and lock durations from the parameters.
        /// </summary>
        void LoadParameters();

        (float MinPressure, float MaxPressure) GetPressureRange();
    }
}
