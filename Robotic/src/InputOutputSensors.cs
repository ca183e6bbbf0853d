using System;
using System.Collections.Generic;

using Robotic.BoardCommunication;
using Robotic.BoardCommunication.Data;

using CommonDataEnumTypes;

using CommonException;
using CommonException.Data;

using Parameters.Interface;

using System.Diagnostics;

namespace Robotic
{
    namespace InputOutputSensors
    {
        /// <summary>
        ///  This module gives access to the physical Input and Ouput
        /// </summary>
        public class InputOutputSensors : IInputOutputSensors
        {

            /// <summary>
            /// When set, lid reads for that thermocycler report it as closed, and its thermo sensor
            /// reads are skipped.
            /// </summary>
            public ThermoID? DisabledThermocycler { get; set; }

            /// <summary>
            /// Argument used to return some datas from boards
            /// </summary>
            private IBData_A_ReadInOutTemperatures _BDataCurrentInOutTemperatures { get; set; }

            #region Loading sensors status
            /// <summary>
            /// External tube sensor status
            /// </summary>
            private bool _externalSensor;
            public bool ExternalSensor => _externalSensor;

            /// <summary>
            /// Flap sensor status
            /// </summary>
            private bool _flapSensor;
            public bool FlapSensor => _flapSensor;

            /// <summary>
            /// Internal tube sensor status
            /// </summary>
            private bool _internalSensor;
            public bool InternalSensor => _internalSensor;


            /// <summary>
            /// Thermo 1 lid sensor status
            /// </summary>
            private LidStatus _closedLid1Sensor;
            public LidStatus ClosedLid1Sensor => _closedLid1Sensor;

            /// <summary>
            /// Thermo 2 lid sensor status
            /// </summary>
            private LidStatus _closedLid2Sensor;
            public LidStatus ClosedLid2Sensor => _closedLid2Sensor;


            /// <summary>
            /// Thermo 1 lid lock sensor status
            /// </summary>
            private LidLockStatus _lockedLid1Sensor;
            public LidLockStatus LockedLid1Sensor => _lockedLid1Sensor;


            /// <summary>
            /// Thermo 2 lid lock sensor status
            /// </summary>
            private LidLockStatus _lockedLid2Sensor;
            public LidLockStatus LockedLid2Sensor => _lockedLid2Sensor;

            /// <summary>
            /// Thermo 1 lid unlock sensor status
            /// </summary>
            private LidUnlockStatus _unlockedLid1Sensor;
            public LidUnlockStatus UnlockedLid1Sensor => _unlockedLid1Sensor;

            /// <summary>
            /// Thermo 2 lid unlock sensor status
            /// </summary>
            private LidUnlockStatus _unlockedLid2Sensor;
            public LidUnlockStatus UnlockedLid2Sensor => _unlockedLid2Sensor;


            /// <summary>
            /// Door lock sensor status
            /// </summary>
            private DoorStatus _unlockDoorSensor;
            public DoorStatus UnlockedDoorSensor => _unlockDoorSensor;

            /// <summary>
            /// Loading Pressure board driver
            /// </summary>
            public IBoardDriver LoadingPressureBoardDriver { get; set; }

            /// <summary>
            /// Robot board driver
            /// </summary>
            public IBoardDriver RobotBoardDriver { get; set; }

            /// <summary>
            /// Thermo 1 board driver
            /// </summary>
            public IBoardDriver TC1BoardDriver { get; set; }

            /// <summary>
            /// Thermo 2 board driver
            /// </summary>
            public IBoardDriver TC2BoardDriver { get; set; }

            /// <summary>
            /// Simulation flags default to false.
            /// </summary>
            public Func<bool> IsLoadingModuleSimulated { get; set; } = () => false;
            public Func<bool> IsRobotModuleSimulated { get; set; } = () => false;
            /// <summary>
            /// Is true if the thermo 1 board is simulated 
            /// </summary>
            public Func<bool> IsTC1ModuleSimulated { get; set; } = () => false;

            /// <summary>
            /// Is true if the thermo 2 board is simulated 
            /// </summary>
            public Func<bool> IsTC2ModuleSimulated { get; set; } = () => false;

            public Func<bool> IsDoorModuleSimulated { get; set; } = () => false;


            /// <summary>
            /// The board value that means "active" for each valve. Valves not listed here throw
            /// KeyNotFoundException in IsSolenoidValveActive and SetSolenoidValveOutput.
            /// </summary>
            private readonly Dictionary<SolenoidValves, int> SolenoidValvesActiveStates = new Dictionary<SolenoidValves, int>()
            {
                { SolenoidValves.LidLockTC1, 1 },
                { SolenoidValves.LidLockTC2, 1 },
                { SolenoidValves.ClosePinch, 1 }
            };
            /// <summary>
            /// Serialises the read-modify-write of the valve states, so concurrent callers do not
            /// overwrite each other's changes.
            /// </summary>
            private readonly object _mutexSetSVOutput = new();
            #endregion

            #region Auto update parameters

            /// <summary>
            /// Last time that the insert area sensors have been updated
            /// </summary>
            private int _insertAreaLastUpdateTime = (int)DateTime.MinValue.Ticks;

            /// <summary>
            /// Last time that the lid sensors have been updated
            /// </summary>
            private int _lidSensorLastUpdateTime = (int)DateTime.MinValue.Ticks;

            /// <summary>
            /// Last time that the thermo 1 sensors have been updated
            /// </summary>
            private int _thermo1SensorsLastUpdateTime = (int)DateTime.MinValue.Ticks;

            /// <summary>
            /// Last time that the thermo 2 sensors have been updated
            /// </summary>
            private int _thermo2SensorsLastUpdateTime = (int)DateTime.MinValue.Ticks;

            /// <summary>
            /// Last time that the input-output temperatures have been updated
            /// </summary>
            private int _inoutTemperaturesLastUpdateTime = (int)DateTime.MinValue.Ticks;

            #endregion

            #region instrument

            readonly private IParametersManager _parametersManager;
            private InstrumentType _instrumentType;

            #endregion

            /// <summary>
            /// Constructor
            /// </summary>
            public InputOutputSensors(IParametersManager parametersManager)
            {
                _parametersManager = parametersManager;

                _BDataCurrentInOutTemperatures = new BData_A_ReadInOutTemperatures();

                _lockedLid1Sensor = LidLockStatus.NotLocked;
                _lockedLid2Sensor = LidLockStatus.NotLocked;

                _unlockedLid1Sensor = LidUnlockStatus.NotUnlocked;
                _unlockedLid2Sensor = LidUnlockStatus.NotUnlocked;
            }

            /// <summary>
            /// Read all the status of the insert area's sensors
            /// </summary>
            public void ReadInsertAreaAndDoorSensors(bool force = false)
            {
                var tickCount = Environment.TickCount;

                // The board is read at most once per 200 ms unless force is set. Within that
                // window the cached values are kept.
                if (!force && TimeSpan.FromMilliseconds(unchecked((uint)(tickCount - _insertAreaLastUpdateTime))) <= TimeSpan.FromMilliseconds(200))
                {
                    return;
                }

                _insertAreaLastUpdateTime = tickCount;

                BData_N_ReadSensorStatus BDataSensorStatus = new BData_N_ReadSensorStatus();
                LoadingPressureBoardDriver.ExecuteBoardCommand(BDataSensorStatus);

                // For debug purpose
                bool oldExternalSensor = _externalSensor;
                bool oldInternalSensor = _internalSensor;
                bool oldFlapSensor = _flapSensor;
                DoorStatus oldDoorState = _unlockDoorSensor;

                _externalSensor = BDataSensorStatus.rExternalSensor;
                _internalSensor = BDataSensorStatus.rInternalSensor;
                _flapSensor = BDataSensorStatus.rFlapSensor;
                _unlockDoorSensor = BDataSensorStatus.rDoorSensor;

                if (oldExternalSensor != _externalSensor || oldFlapSensor != _flapSensor || oldInternalSensor != _internalSensor || oldDoorState != _unlockDoorSensor)
                {
                    Trace.TraceInformation($"Loading sensors status changed: External {ExternalSensor}, Flap {FlapSensor}, Internal {InternalSensor}, Door {UnlockedDoorSensor}");
                }
            }

            /// <summary>
            /// Read all the lid's sensors' status
            /// </summary>
            public void ReadLidSensors()
            {
                var tickCount = Environment.TickCount;

                // This read has no force option. Calls within 200 ms of the last read return the
                // cached state.
                if (TimeSpan.FromMilliseconds(unchecked((uint)(tickCount - _lidSensorLastUpdateTime))) <= TimeSpan.FromMilliseconds(200))
                {
                    return;
                }

                _lidSensorLastUpdateTime = tickCount;

                BData_Q_ReadInputStates BDataInputstates = new BData_Q_ReadInputStates();
                RobotBoardDriver.ExecuteBoardCommand(BDataInputstates);

                // A disabled thermocycler is always reported as lid closed, whatever the board
                // returns.
                _closedLid1Sensor = DisabledThermocycler == ThermoID.TC1 ? LidStatus.Closed : BDataInputstates.rLid1State;
                _closedLid2Sensor = DisabledThermocycler == ThermoID.TC2 ? LidStatus.Closed : BDataInputstates.rLid2State;
            }

            /// <summary>
            /// Read sensors for a thermocycler
            /// </summary>
            /// <param name="thermo">Thermocycler</param>
            public void ReadThermoSensors(ThermoID thermo)
            {
                // do not read sensors when thermocycler is disabled
                if (thermo == DisabledThermocycler)
                {
                    // The cached lock and unlock states of a disabled thermocycler are left as
                    // they were.
                    return;
                }

                // Any thermo other than TC1 is treated as TC2.
                if (thermo == ThermoID.TC1)
                {
                    var tickCount = Environment.TickCount;

                    // Each thermocycler has its own 200 ms throttle, so reading one does not delay
                    // the other.
                    if (TimeSpan.FromMilliseconds(unchecked((uint)(tickCount - _thermo1SensorsLastUpdateTime))) <= TimeSpan.FromMilliseconds(200))
                    {
                        return;
                    }

                    _thermo1SensorsLastUpdateTime = tickCount;

                    BData_s_ReadOtherDatas BDataOtherDatas = new BData_s_ReadOtherDatas();
                    TC1BoardDriver.ExecuteBoardCommand(BDataOtherDatas);
                    _lockedLid1Sensor = BDataOtherDatas.rLidLocked;
                    _unlockedLid1Sensor = BDataOtherDatas.rLidUnlocked;

                }
                else
                {
                    var tickCount = Environment.TickCount;

                    if (TimeSpan.FromMilliseconds(unchecked((uint)(tickCount - _thermo2SensorsLastUpdateTime))) <= TimeSpan.FromMilliseconds(200))
                    {
                        return;
                    }

                    _thermo2SensorsLastUpdateTime = tickCount;

                    BData_s_ReadOtherDatas BDataOtherDatas = new BData_s_ReadOtherDatas();
                    TC2BoardDriver.ExecuteBoardCommand(BDataOtherDatas);
                    _lockedLid2Sensor = BDataOtherDatas.rLidLocked;
                    _unlockedLid2Sensor = BDataOtherDatas.rLidUnlocked;
                }
            }

            /// <summary>
            /// Unlock a the door
            /// </summary>
            /// <param name="delay">The delay to wait before the unlock</param>
            public void UnlockedDoor(int delay)
            {
                BData_a_WriteUnlockDoor BDataUnlockDoor = new BData_a_WriteUnlockDoor()
                {
                    sDoorState = DoorStatus.Unlocked,
                    sDelay = (byte)delay
                };
                LoadingPressureBoardDriver.ExecuteBoardCommand(BDataUnlockDoor);
            }

            #region Solenoid Valves

            private List<int> GetSolenoidValveStates()
            {
                BData_08_ReadSolenoidValveState BDataSolenoidValves = new BData_08_ReadSolenoidValveState();
                LoadingPressureBoardDriver.ExecuteBoardCommand(BDataSolenoidValves);
                return BDataSolenoidValves.rSolenoidValveStates;
            }

            /// <summary>
            /// Indexes the board's state list by the enum value. The list must be longer than that
            /// index.
            /// </summary>
            public bool IsSolenoidValveActive(SolenoidValves SV) => GetSolenoidValveStates()[(int)SV] == SolenoidValvesActiveStates[SV];

            public void SetSolenoidValveOutput(SolenoidValves SV, bool setActive)
            {
                lock (_mutexSetSVOutput)
                {
                    List<int> SVStates = GetSolenoidValveStates();
                    // Active states are 1, so the inactive state is 1 - 1 = 0.
                    int SVToggleState = setActive ? SolenoidValvesActiveStates[SV] : 1 - SolenoidValvesActiveStates[SV];

                    // The board is written only when the valve's state actually changes.
                    if (SVToggleState != SVStates[(int)SV])
                    {
                        SVStates[(int)SV] = SVToggleState;

                        var BDataSolenoidValves = new BData_07_WriteSolenoidValveState();
                        // The whole state list is written back with just one entry changed. This
                        // is why the read and the write share the lock.
                        BDataSolenoidValves.sSolenoidValveStates = SVStates;
                        LoadingPressureBoardDriver.ExecuteBoardCommand(BDataSolenoidValves);
                    }
                }
            }

            #endregion

            #region Input-Output Temperatures

            /// <summary>
            /// Get the board inputs-outputs temperatures
            /// </summary>
            public void GetInOutTemperaturesFromBoard()
            {
                var tickCount = Environment.TickCount;

                // The board is queried at most every 200 ms. In between, the last result stays in
                // the shared data object.
                if (TimeSpan.FromMilliseconds(unchecked((uint)(tickCount - _inoutTemperaturesLastUpdateTime))) <= TimeSpan.FromMilliseconds(200))
                {
                    return;
                }

                _inoutTemperaturesLastUpdateTime = tickCount;
                LoadingPressureBoardDriver.ExecuteBoardCommand(_BDataCurrentInOutTemperatures);
            }

            /// <summary>
            /// Read the board's internal temperature get by the board in the function GetInOutTemperaturesFromBoard
            /// </summary>
            public float ReadInternalTemperature()
            {
                // Returns the value from the last GetInOutTemperaturesFromBoard call, with no new
                // board read. Before any fetch it is whatever the new data object holds.
                return _BDataCurrentInOutTemperatures.rInTemperature;
            }
            #endregion

            /// <summary>
            /// Initialization
            /// </summary>
            public void LoadParameters()
            {
                try
                {
                    // Enum.Parse throws on a name that is not an InstrumentType. That failure is
                    // reported as a parameter load error.
                    _instrumentType = (InstrumentType)Enum.Parse(typeof(InstrumentType), _parametersManager.GetParameter("Instrument.InstrumentType").GetValue().GetString());
                }
                catch (Exception e)
                {
                    Trace.TraceError("Impossible to read IO parameter : " + e.Message);
                    throw new ManagedException(ErrorCodes.ErrorLoadingParameter, "Impossible to load a parameter");
                }
            }
        }
    }
}
