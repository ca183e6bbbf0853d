/*
 * Decorates a real IBoardDriver, forwarding properties and events to it, while for commands it
 * decides per board whether to use hardware or fake the response. The per-board
 * ExecuteBoardCommand_* method is picked from an array indexed by BoardID. It reports whether
 * simulation is active and, as a side effect, records the active simulation reference, which
 * ExecuteBoardCommand then switches on. An OCD event from the user-action object arms one axis,
 * and the next status read for that axis reports OCD and disarms it. After every command, an
 * injected fault can overwrite the result until a delayed reset clears it.
 */
using System;
using Robotic;
using Robotic.BoardCommunication;
using Robotic.BoardCommunication.Data;
using Simulation.Base;
using Robotic.Com232;
using Simulation.Base.Interfaces;
using Simulation.Base.SimulationSharedObjects;
using CommonException.Data;
using CommonData.Data;
using System.Threading.Tasks;
using System.Diagnostics;
using CommonDataEnumTypes;

namespace Simulation.Robotic.Modules
{
    public class BoardDriverSimulation : SimulationDecoratorBase, IBoardDriver
    {
        private readonly IBoardDriver _boardDriver = null!;
        private ISimulationBoardDriverUserAction _simulationBoardDriverUserAction = null!;
        private ISimulationErrorInjector _simulationErrorInjector = null!;
        /// <summary>
        /// Written only by the ExecuteBoardCommand_* lambdas, so it reflects the last
        /// IsBoardInSimulationMode call.
        /// </summary>
        private SimulationReference _boardDriverSimulationRef;
        /// <summary>
        /// At most one pending OCD axis; null means nothing is armed.
        /// </summary>
        private RoboticAxisID? _axisToRaiseOCDEventOn;

        /// <summary>
        /// Indexed with (int)BoardID, so the order must follow the ElectronicBoardID values. A
        /// board value past the fifth entry throws IndexOutOfRangeException.
        /// </summary>
        private Func<bool>[] _boardDriverN_SimulationFct = null!;

        /// <summary>
        /// Version reported while simulated; a simulated DownloadFirmware replaces it.
        /// </summary>
        private string _simuBoardVersion = "V1.00 Simu";

        /// <summary>
        /// Constructor BoardDriverSimulation
        /// </summary>
        /// <param name="boardDriver">IBoardDriver</param>
        /// <param name="invoker">The invoker to simulate</param>
        /// <param name="simulationBoardDriverUserAction">User interactions</param>
        public BoardDriverSimulation(IBoardDriver boardDriver, ISimulationInvoker invoker, ISimulationBoardDriverUserAction simulationBoardDriverUserAction, ISimulationErrorInjector simulationErrorInjector) : base(invoker)
        {
            _boardDriver = boardDriver;
            _simulationBoardDriverUserAction = simulationBoardDriverUserAction;
            _simulationErrorInjector = simulationErrorInjector;
            if (_simulationBoardDriverUserAction != null)
            {
                _simulationBoardDriverUserAction.SimulationOCDEvent += OnSimuRaiseOCDEvent;
            }
            _boardDriverN_SimulationFct = new Func<bool>[] { ExecuteBoardCommand_Robot, ExecuteBoardCommand_LoadingPressure, ExecuteBoardCommand_Thermocycler1, ExecuteBoardCommand_Thermocycler2, ExecuteBoardCommand_IMF };
        }

        /// <summary>
        /// Destructor BoardDriver Simulation
        /// </summary>
        ~BoardDriverSimulation()
        {
            if (_simulationBoardDriverUserAction != null)
            {
                _simulationBoardDriverUserAction.SimulationOCDEvent -= OnSimuRaiseOCDEvent;
            }
        }

        public event Action NotifyDownloadFirmware
        {
            add => _boardDriver.NotifyDownloadFirmware += value;
            remove => _boardDriver.NotifyDownloadFirmware -= value;
        }
        public event Action NotifyBoardUcReset
        {
            add => _boardDriver.NotifyBoardUcReset += value;
            remove => _boardDriver.NotifyBoardUcReset -= value;
        }

        /// <summary>
        /// BoardID Accessor
        /// </summary>
        public ElectronicBoardID BoardID
        {
            get => _boardDriver.BoardID;
            set => _boardDriver.BoardID = value;
        }

        /// <summary>
        /// Accessor BoardName
        /// </summary>
        public string BoardName
        {
            get => _boardDriver.BoardName;
            set => _boardDriver.BoardName = value;
        }
        public string ExpectedFirmwareVersion => _boardDriver.ExpectedFirmwareVersion;

        /// <summary>
        /// Set Board disabled
        /// </summary>
        public bool IsDisabled
        {
            get => _boardDriver.IsDisabled;
            set => _boardDriver.IsDisabled = value;
        }

        public CommonException.Data.ErrorCodes ErrorCodeBase
        {
            get => _boardDriver.ErrorCodeBase;
            set => _boardDriver.ErrorCodeBase = value;
        }

        /// <summary>
        /// Stop Com Port
        /// </summary>
        public void StopCom()
        {
            // In simulation, the real port is left untouched.
            if (!IsBoardInSimulationMode())
            {
                _boardDriver.StopCom();
            }
        }

        /// <summary>
        /// Simulated boards report the port as available without querying hardware.
        /// </summary>
        public bool IsPortComAvailable()
        {
            if (IsBoardInSimulationMode()) return true;
            return _boardDriver.IsPortComAvailable();
        }

        public void ExecuteBoardCommand(IBoardData BData)
        {
            if (IsBoardInSimulationMode())
            {
                switch (_boardDriverSimulationRef)
                {
                    // Read temperature from board on demand
                    case SimulationReference.DEBUG_SIMULATION:
                        // Debug mode fakes a fixed LED temperature of 35.5 and a status that is
                        // never busy.
                        if (BData is BData_B_ReadLedRegul) { (BData as BData_B_ReadLedRegul)!.rLedsTemp = 35.5f; };
                        if (BData is BData_E_ReadStatus) { (BData as BData_E_ReadStatus)!.rBUSY = false; };
                        break;

                    // RaiseOCD on axis after simulated Move
                    case SimulationReference.FACTORY_DEFENSE:
                        if (BData is BData_E_ReadStatus)
                        {
                            BData_E_ReadStatus data = (BData as BData_E_ReadStatus)!;
                            data.rBUSY = false;
                            // Example: OCD is armed for RobotAxisY on the robot board. A status
                            // read with sAxis 1 maps to RobotAxisY, so rOCD is set and the axis is
                            // disarmed, and only that one read sees the OCD.
                            if (_axisToRaiseOCDEventOn != null &&
                                _axisToRaiseOCDEventOn == GetRoboticAxisID(data.sAxis))
                            {
                                data.rOCD = true;
                                _axisToRaiseOCDEventOn = null;
                            }
                        }
                        break;

                    // Any other reference leaves BData unchanged, and the real driver is not
                    // called either.
                    default:
                        // CUSTOM_SIMULATION not managed here
                        break;
                }
            }
            else
            {
                _boardDriver.ExecuteBoardCommand(BData);
            }

            //Inject an error
            if (_simulationErrorInjector.IsTriggeredFunctionInFault())
            {
                OverrideBoardCommand(BData);
            }
        }

        private void OverrideBoardCommand(IBoardData BData)
        {
            RoboticFault roboticFault = _simulationErrorInjector.GetRoboticFunctionInFault()!;
            // Applies only when the fault names module "IBoardDriver", a method name equal to the
            // BData class name, and AbnormalLedTemperature. BData is then treated as
            // BData_B_ReadLedRegul and given 25.5 instead of the real or 35.5 value.
            if (roboticFault.ModuleName == "IBoardDriver" &&
                BData.GetType().Name == roboticFault.MethodName &&
                roboticFault.ErrorCode == ErrorCodes.AbnormalLedTemperature)
            {
                (BData as BData_B_ReadLedRegul)!.rLedsTemp = 25.5f;
                // Not awaited. The fault stays active for 10000 ms, so every matching command in
                // that window is overridden.
                Task.Run(async () =>
                {
                    await Task.Delay(10000);
                    _simulationErrorInjector.ResetRoboticFunctionInfault();
                });
            }
        }

        private bool IsBoardInSimulationMode()
        {
            // Without a wrapped driver, the board is never simulated.
            if (_boardDriver == null) return false;
            else return _boardDriverN_SimulationFct[(int)BoardID]();
        }

        /// <summary>
        /// Returning false selects hardware. The robot and loading-pressure boards accept debug and
        /// factory-defense simulation, while the thermocycler and IMF boards accept only debug
        /// simulation.
        /// </summary>
        public bool ExecuteBoardCommand_Robot()
        {
            Func<bool> defaultMethod = () => { return false; };

            return SimulateMethod(
                defaultMethod: defaultMethod,
                debugReference: (SimulationReference.DEBUG_SIMULATION, () =>
                {
                    _boardDriverSimulationRef = SimulationReference.DEBUG_SIMULATION;
                    return true;
                }),
                factoryDefenseReference: (SimulationReference.FACTORY_DEFENSE, () =>
                {
                    _boardDriverSimulationRef = SimulationReference.FACTORY_DEFENSE;
                    return true;
                }));
        }

        public bool ExecuteBoardCommand_LoadingPressure()
        {
            Func<bool> defaultMethod = () => { return false; };

            return SimulateMethod(
                defaultMethod: defaultMethod,
                debugReference: (SimulationReference.DEBUG_SIMULATION, () =>
                {
                    _boardDriverSimulationRef = SimulationReference.DEBUG_SIMULATION;
                    return true;
                }),
                factoryDefenseReference: (SimulationReference.FACTORY_DEFENSE, () =>
                {
                    _boardDriverSimulationRef = SimulationReference.FACTORY_DEFENSE;
                    return true;
                }));
        }

        public bool ExecuteBoardCommand_Thermocycler1()
        {
            Func<bool> defaultMethod = () => { return false; };

            return SimulateMethod(
                defaultMethod: defaultMethod,
                debugReference: (SimulationReference.DEBUG_SIMULATION, () =>
                {
                    _boardDriverSimulationRef = SimulationReference.DEBUG_SIMULATION;
                    return true;
                }));
        }

        public bool ExecuteBoardCommand_Thermocycler2()
        {
            Func<bool> defaultMethod = () => { return false; };

            return SimulateMethod(
                defaultMethod: defaultMethod,
                debugReference: (SimulationReference.DEBUG_SIMULATION, () =>
                {
                    _boardDriverSimulationRef = SimulationReference.DEBUG_SIMULATION;
                    return true;
                }));
        }

        public bool ExecuteBoardCommand_IMF()
        {
            Func<bool> defaultMethod = () => { return false; };

            return SimulateMethod(
                defaultMethod: defaultMethod,
                debugReference: (SimulationReference.DEBUG_SIMULATION, () =>
                {
                    _boardDriverSimulationRef = SimulationReference.DEBUG_SIMULATION;
                    return true;
                }));
        }

        public string GetFirmwareVersion(bool throwException = false)
        {
            // A disabled board falls through to the real driver even when simulated.
            if (IsBoardInSimulationMode() && !_boardDriver.IsDisabled)
            {
                return _simuBoardVersion;
            }
            else
            {
                return _boardDriver.GetFirmwareVersion(throwException);
            }
        }

        public void DownloadFirmware()
        {
            if (IsBoardInSimulationMode())
            {
                // After a simulated download, the reported version becomes the expected version
                // plus " Simu".
                _simuBoardVersion = _boardDriver.ExpectedFirmwareVersion + " Simu";
            }
            else
            {
                _boardDriver.DownloadFirmware();
            }
        }

        /// <summary>
        /// Maps a board-local axis index to the global axis. Other boards or indices give null,
        /// which never matches an armed axis.
        /// </summary>
        private RoboticAxisID? GetRoboticAxisID(UInt16 sAxis)
        {
            switch (BoardID)
            {
                case ElectronicBoardID.RobotBoard:
                    switch (sAxis)
                    {
                        case 0:
                            return RoboticAxisID.RobotAxisX;
                        case 1:
                            return RoboticAxisID.RobotAxisY;
                        case 2:
                            return RoboticAxisID.RobotAxisZ;
                        case 3:
                            return RoboticAxisID.OpticalAxisLeds;
                        default:
                            return null;
                    }
                case ElectronicBoardID.LoadingPressureBoard:
                    switch (sAxis)
                    {
                        case 0:
                            return RoboticAxisID.LoadingAxisBasket;
                        case 1:
                            return RoboticAxisID.LoadingAxisLift;
                        case 2:
                            return RoboticAxisID.LoadingAxisFork;
                        default:
                            return null;
                    }
                default:
                    return null;
            }
        }

        /// <summary>
        /// Axes that do not belong to this board are ignored. A new event for a valid axis
        /// overwrites any axis still pending.
        /// </summary>
        private void OnSimuRaiseOCDEvent(RoboticAxisID axis)
        {
            Debug.WriteLine($"{nameof(BoardDriverSimulation)}.{nameof(OnSimuRaiseOCDEvent)} {nameof(BoardID)}:{BoardID} {nameof(axis)}:{Enum.GetName(axis)}");
            switch (BoardID)
            {
                case ElectronicBoardID.RobotBoard:
                    if (axis == RoboticAxisID.RobotAxisX ||
                        axis == RoboticAxisID.RobotAxisY ||
                        axis == RoboticAxisID.RobotAxisZ ||
                        axis == RoboticAxisID.OpticalAxisLeds)
                    {
                        _axisToRaiseOCDEventOn = axis;
                    }
                    break;
                case ElectronicBoardID.LoadingPressureBoard:
                    if (axis == RoboticAxisID.LoadingAxisBasket ||
                        axis == RoboticAxisID.LoadingAxisLift ||
                        axis == RoboticAxisID.LoadingAxisFork)
                        _axisToRaiseOCDEventOn = axis;
                    break;
            }
        }
    }
}
