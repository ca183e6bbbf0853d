/*
 * Exposes the pressure module to remote clients by forwarding each request to it and converting
 * results into transfer objects. Several reads follow a fetch-then-read order: a Get call on the
 * module comes first, then a Read call returns the value, as in ReadPressureSetpoint and
 * GetRegulationThermocyclerState. Property changes on the module become client events that carry
 * only the status. Commands such as the lid lock return an id that CheckPressureCmdStatus later
 * resolves through the command manager.
 */
using CommonData;
using CommonException.Extensions;
using CommunicationInterfaces;
using CommunicationPocos;
using GalvoTro.Communication.Grpc.Server;
using Robotic.Pressure;
using Robotic.RoboticCommand;

namespace Robotic.Communication
{
    public class ServerPressure : ServerModuleBase, IPressureCommunication
    {
        private readonly IPressure _pressure;
        private readonly IRoboticCmdManager _cmdManager;

        public event Action<PressurePoco> OnPropertyChanged;

        public ServerPressure
            (
            IPressure pressure,
            IRoboticCmdManager cmdManager,
            IServerProxy serverProxy
            )
            : base(serverProxy)
        {
            _pressure = pressure;
            _pressure.PropertyChanged += Pressure_PropertyChanged;
            _cmdManager = cmdManager;
        }
        /// <summary>
        /// Detaches the handler attached in the constructor.
        /// </summary>
        ~ServerPressure()
        {
            _pressure.PropertyChanged -= Pressure_PropertyChanged;
        }
        /// <summary>
        /// Only Status is filled in; the other PressurePoco fields keep their defaults, and the
        /// event argument is not read.
        /// </summary>
        private void Pressure_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            PressurePoco pressurePoco = new PressurePoco
            {
                Status = _pressure.Status
            };
            PropertyChanged(pressurePoco);
        }

        /// <summary>
        /// Reads the firmware version from the board driver and the tank and thermocycler pressure
        /// settings from the module. It logs them as trace information and returns the same object.
        /// </summary>
        public PressurePoco GetProperties()
        {
            var answer = new PressurePoco
            {
                Version = _pressure.PressureBoardDriver.GetFirmwareVersion(),
                DefaultPressureTank = _pressure.DefaultPressureTank,
                MaxPressureTank = _pressure.MaxPressureTank,
                DefaultPressureThermocycler = _pressure.DefaultPressureThermocycler,
                MaxPressureThermocycler = _pressure.MaxPressureThermocycler,
                DefaultSlopeThermocycler = _pressure.DefaultSlopeThermocycler,
                Status = _pressure.Status,
                LidLockTimeoutAfterSendCde = _pressure.LidLockTimeoutAfterSendCde
            };

            System.Diagnostics.Trace.TraceInformation("Pressure.GetProperties",
                                                      "Version=" + answer.Version,
                                                      $"Max pressure Tank={answer.MaxPressureTank}",
                                                      $"Default pressure Tank={answer.DefaultPressureTank}",
                                                      $"Max pressure Thermocycler={answer.MaxPressureThermocycler}",
                                                      $"Default pressure Thermocycler={answer.DefaultPressureThermocycler}",
                                                      $"Default slope Thermocycler={answer.DefaultSlopeThermocycler}",
                                                      $"Status={answer.Status}",
                                                      $"LidLockTimeoutAfterSendCde={answer.LidLockTimeoutAfterSendCde}"
                                                      );
            return answer;
        }
        public void Initialize()
        {
            _pressure.Initialize();
        }
        /// <summary>
        /// Passes the activation flag and target pressure through unchanged; as a ushort, the
        /// pressure is limited to 0 through 65535.
        /// </summary>
        public void SetRegulationTank(bool activation, ushort pressure)
        {
            _pressure.SetRegulationTank(activation, pressure);
        }
        public bool GetRegulationTankState()
        {
            return _pressure.GetRegulationTankState();
        }
        /// <summary>
        /// Returns nothing; it only triggers the module's fetch of pressure information from the
        /// board.
        /// </summary>
        public void GetPressures()
        {
            _pressure.GetPressuresInformationFromBoard();
        }

        public float ReadPressureTank()
        {
            return _pressure.ReadPressureTank();
        }

        public float ReadPressureThermocycler(CommonDataEnumTypes.ThermoID thermo)
        {
            return _pressure.ReadPressureThermocycler(thermo);
        }

        /// <summary>
        /// Fetches the thermocycler's regulation state before reading the last setpoint and slope.
        /// Only the setpoint is returned; the slope is discarded.
        /// </summary>
        public uint ReadPressureSetpoint(CommonDataEnumTypes.ThermoID thermo)
        {
            _pressure.GetRegulationThermocycler(thermo);
            _pressure.GetLastPressureSetPointAndSlope(thermo, out uint setpoint, out _);
            return setpoint;
        }
        public void SetRegulationThermocycler(CommonDataEnumTypes.ThermoID thermo, bool activation, ushort pressure, float slope)
        {
            _pressure.SetRegulationThermocycler(thermo, activation, pressure, slope);
        }
        public void StopRegulationThermocycler(CommonDataEnumTypes.ThermoID thermo)
        {
            _pressure.StopRegulationThermocycler(thermo);
        }
        /// <summary>
        /// Follows the same order as ReadPressureSetpoint: it fetches the regulation state, then
        /// reads the activation flag.
        /// </summary>
        public bool GetRegulationThermocyclerState(CommonDataEnumTypes.ThermoID thermo)
        {
            _pressure.GetRegulationThermocycler(thermo);
            return _pressure.ReadActivationThermocycler(thermo);
        }
        /// <summary>
        /// Returns the command's state as the module hands it back. Its IdCmd can be passed to
        /// CheckPressureCmdStatus for the outcome.
        /// </summary>
        public RoboticCmdPoco ThermocyclerLidLock(CommonDataEnumTypes.ThermoID thermo, bool state, CommonDataEnumTypes.CallingMode mode)
        {
            var cmd = _pressure.ThermocyclerLidLock(thermo, state, mode);
            return new RoboticCmdPoco
            {
                IdCmd = cmd.Id,
                StatusCmd = cmd.StatusCmd,
                ErrorMessage = cmd.Exception?.Message,
                ErrorCode = cmd.Exception.GetManagedExceptionErrorCode(),
            };
        }
        /// <summary>
        /// Only TC1 and TC2 have lid lock durations; any other thermocycler id returns 0.
        /// </summary>
        public int GetLidLockDuration(CommonDataEnumTypes.ThermoID thermo)
        {
            return thermo switch
            {
                CommonDataEnumTypes.ThermoID.TC1 => _pressure.TC1LidLockDuration,
                CommonDataEnumTypes.ThermoID.TC2 => _pressure.TC2LidLockDuration,
                _ => 0,
            };
        }

        public bool? GetElectrovalveThermocycler(CommonDataEnumTypes.ThermoID thermo)
        {
            return _pressure.GetElectrovalveThermocycler(thermo);
        }

        /// <summary>
        /// Fetches the board calibration, then returns the board values next to the stored
        /// parameter values for ADC slope, ADC offset and DAC10V, so a client can compare the two
        /// sets.
        /// </summary>
        public PressureValvesPoco GetPressureValveConfiguration(CommonDataEnumTypes.ThermoID thermo)
        {
            _pressure.GetThermocyclerCalibrationFromBoard(thermo);
            var parameters = _pressure.GetThermocyclerCalibrationFromParameters(thermo);
            return new PressureValvesPoco
            {
                thermo = thermo,
                PressureValvesADCSlopeBoard = _pressure.ReadThermocyclerADCSlope(thermo),
                PressureValvesADCOffsetBoard = _pressure.ReadThermocyclerADCOffset(thermo),
                PressureValvesDACBoard = _pressure.ReadThermocyclerDAC10V(thermo),
                PressureValvesADCSlopeParameter = parameters.SlopeADC,
                PressureValvesADCOffsetParameter = parameters.OffsetADC,
                PressureValvesDACParameter = parameters.DAC10V,
            };
        }

        /// <summary>
        /// Writes the stored parameter calibration to the board, the opposite direction to
        /// CopyPressureValveConfigurationToParameters.
        /// </summary>
        public void CopyPressureValveConfigurationToBoard(CommonDataEnumTypes.ThermoID thermo)
        {
            var parameters = _pressure.GetThermocyclerCalibrationFromParameters(thermo);
            _pressure.SetThermocyclerCalibrationBoard(thermo,
                                                      parameters.SlopeADC,
                                                      parameters.OffsetADC,
                                                      parameters.DAC10V);
        }

        /// <summary>
        /// Fetches the board calibration before reading it, then stores the three board values as
        /// the parameters.
        /// </summary>
        public void CopyPressureValveConfigurationToParameters(CommonDataEnumTypes.ThermoID thermo)
        {
            _pressure.GetThermocyclerCalibrationFromBoard(thermo);
            var pressureValvesADCSlope = _pressure.ReadThermocyclerADCSlope(thermo);
            var pressureValvesADCOffset = _pressure.ReadThermocyclerADCOffset(thermo);
            var pressureValves10DAC = _pressure.ReadThermocyclerDAC10V(thermo);
            _pressure.SetThermocyclerCalibrationParameters(thermo,
                                                           pressureValvesADCSlope,
                                                           pressureValvesADCOffset,
                                                           pressureValves10DAC);
        }

        public bool ReadThermoPressureError(CommonDataEnumTypes.ThermoID thermo)
        {
            return _pressure.ReadThermoPressureError(thermo);
        }

        public void PropertyChanged(PressurePoco pressurePoco)
        {
            OnPropertyChanged?.Invoke(pressurePoco);
        }

        /// <summary>
        /// An unknown id yields a NoStatus answer that echoes the requested id. A known command
        /// goes to the module's WaitEndCmd with -1 as its second argument, and its id, status,
        /// message and error code are copied back; ErrorMessage is null when there is no exception.
        /// </summary>
        public RoboticCmdPoco CheckPressureCmdStatus(RoboticCmdPoco cmdPoco)
        {
            var cmd = _cmdManager.GetCmdById(cmdPoco.IdCmd);
            if (cmd == null)
            {
                return new RoboticCmdPoco
                {
                    IdCmd = cmdPoco.IdCmd,
                    StatusCmd = CommonDataEnumTypes.RoboticStatusCmd.NoStatus
                };
            }
            var cmdAnswer = _pressure.WaitEndCmd(cmd, -1);

            return new RoboticCmdPoco
            {
                IdCmd = cmdAnswer.Id,
                StatusCmd = cmdAnswer.StatusCmd,
                ErrorMessage = cmdAnswer.Exception?.Message,
                ErrorCode = cmdAnswer.Exception.GetManagedExceptionErrorCode()
            };
        }

        public bool IsTankInPressureRegulationRegulated()
        {
            return _pressure.IsTankInPressureRegulationRegulated();
        }

        public bool IsTankInPressureRegulation()
        {
            return _pressure.IsTankInPressureRegulation();
        }

        public bool IsThermoInRegulation(CommonDataEnumTypes.ThermoID thermo)
        {
            return _pressure.IsThermoInRegulation(thermo);
        }

        public bool IsThermoInRegulationRegulated(CommonDataEnumTypes.ThermoID thermo)
        {
            return _pressure.IsThermoInRegulationRegulated(thermo);
        }

        /// <summary>
        /// Like GetPressures, returns nothing and only triggers the module's fetch from the board;
        /// ReadInternalTemperature returns a value separately.
        /// </summary>
        public void GetInOutTemperatures()
        {
            _pressure.GetInOutTemperaturesFromBoard();
        }
        public float ReadInternalTemperature()
        {
            return _pressure.ReadInternalTemperature();
        }
        public void SetGeneralFanActivation(bool activation)
        {
            _pressure.SetGeneralFanActivation(activation);
        }
    }
}
