/*
 * Wraps a real IRobot so the robot module can run either against hardware or in simulation modes.
 * Most members forward straight to the wrapped robot, with motion and lid queries routed through
 * RoboticManager.Execute. Initialize, MoveLid and RobotModule_Simulation instead pass
 * SimulateMethod from SimulationDecoratorBase a real action plus alternative actions tagged with a
 * SimulationReference. The constructor gives the axes, the pinch and the I/O sensors a callback to
 * IsModuleInSimulationMode so they can ask at call time whether the module is simulated. Lid
 * handling keeps a two-entry local lid cache and pushes lid requests into
 * ISimulationSensorsUserActions so the simulated sensors follow the requested lid state.
 */
using CommonDataEnumTypes;
using CommonException.Data;
using CommonException;
using Robotic.BoardCommunication;
using Robotic.InputOutputSensors;
using Robotic.Robot;
using Robotic.RoboticCommand;
using Robotic;
using Simulation.Base.Helper;
using Simulation.Base.Interfaces;
using Simulation.Base.Persistence;
using Simulation.Base.SimulationSharedObjects;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;
using Simulation.Base;

namespace Simulation.Robotic.Modules;

public class RobotSimulation : SimulationDecoratorBase, IRobot
{
    public event Action<CommonDataEnumTypes.LidStatus[]> LidStatusChanged;

    /// <summary>
    /// Handlers are stored on the wrapped robot, not on this object, so fault notifications come
    /// from the robot itself and removing a handler needs the same delegate instance that was
    /// added.
    /// </summary>
    public event Action<IManagedException> NotifyFeaturesInFault
    {
        add
        {
            _robot.NotifyFeaturesInFault += value;
        }
        remove
        {
            _robot.NotifyFeaturesInFault -= value;
        }
    }

    public RobotAxisDrivers AxisDrivers
    {
        get
        {
            return _robot.AxisDrivers;
        }
    }

    /// <summary>
    /// The setter replaces the driver on the wrapped robot, so the change is seen by anything else
    /// holding that robot.
    /// </summary>
    public IBoardDriver RobotBoardDriver
    {
        get
        {
            return _robot.RobotBoardDriver;
        }
        set
        {
            _robot.RobotBoardDriver = value;
        }
    }

    public IPinch Pinch
    {
        get
        {
            return _robot.Pinch;
        }
    }

    private SimulationPersistent simuPersistenceValues = SimulationPersistent.PersistentValues;

    /// <summary>
    /// The wrapped module. Only the constructor, ChangeStatus and IsModuleInSimulationMode check it
    /// for null; the other members dereference it directly and throw NullReferenceException when it
    /// is null.
    /// </summary>
    private readonly IRobot _robot;

    private readonly IRoboticCmdManager _cmdManager;

    private readonly ISimulationResetEvent _simulationResetEvent;

    private readonly IInputOutputSensors _inputOutPutSensors;

    private readonly ISimulationSensorsUserActions _simulationSensorsUserActions;

    /// <summary>
    /// Lid cache indexed by the integer value of ThermoID; the constructor replaces this default
    /// array with two Closed entries.
    /// </summary>
    private CommonDataEnumTypes.LidStatus[] _lidStatus = new CommonDataEnumTypes.LidStatus[2];

    public RobotSimulation
    (
        IRobot robot, 
        IRoboticCmdManager cmdManager, 
        ISimulationInvoker invoker, 
        ISimulationResetEvent simulationResetEvent, 
        IInputOutputSensors inputOutPutSensors, 
        ISimulationSensorsUserActions simulationSensorsUserActions
    ) : base(invoker)
    {
        _robot = robot;
        _cmdManager = cmdManager;
        _simulationResetEvent = simulationResetEvent;
        _simulationSensorsUserActions = simulationSensorsUserActions;
        _inputOutPutSensors = inputOutPutSensors;
        // Both lids start Closed, entries 0 and 1 being the ones LidPosition reads.
        _lidStatus = new CommonDataEnumTypes.LidStatus[] { CommonDataEnumTypes.LidStatus.Closed, CommonDataEnumTypes.LidStatus.Closed };
        if (_robot != null)
        {
            // Each part gets a delegate rather than a bool, so its answer reflects the simulation
            // mode at the moment it asks, not at construction.
            _robot.AxisDrivers.X.IsParentModuleSimulated = new Func<bool>(IsModuleInSimulationMode);
            _robot.AxisDrivers.Y.IsParentModuleSimulated = new Func<bool>(IsModuleInSimulationMode);
            _robot.AxisDrivers.Z.IsParentModuleSimulated = new Func<bool>(IsModuleInSimulationMode);
            _robot.Pinch.IsParentModuleSimulated = new Func<bool>(IsModuleInSimulationMode);
            // This hookup sits inside the robot null check, so a null robot also leaves the
            // sensors without the callback.
            if (_inputOutPutSensors != null)
            {
                _inputOutPutSensors.IsRobotModuleSimulated = new Func<bool>(IsModuleInSimulationMode);
            }
        }
    }

    ~RobotSimulation()
    {
    }

    public CommonDataEnumTypes.ModuleStatus Status
    {
        get
        {
            return _robot.Status;
        }
    }

    public bool IsReady
    {
        get
        {
            return _robot.IsReady;
        }
    }

    public bool IsStopped
    {
        get
        {
            return _robot.IsStopped;
        }
    }

    /// <summary>
    /// The ?. makes this a no-op when _robot is null; a robot that does not implement IModuleBase
    /// makes the cast throw InvalidCastException.
    /// </summary>
    public void ChangeStatus(bool value, params object[] newStatus)
    {
        ((IModuleBase)_robot)?.ChangeStatus(value, newStatus);
    }

    public void CheckStatus(MethodInfo methodInfo)
    {
        _robot.CheckStatus(methodInfo);
    }

    public CommonDataEnumTypes.LidStatus[] LidStatus
    {
        get
        {
            return _lidStatus;
        }
        // Replacing the array changes what LidPosition indexes; an array shorter than two entries
        // makes LidPosition throw for the missing thermo.
        set
        {
            _lidStatus = value;
        }
    }

    public Func<bool> LoadingModuleIsBasketAtWorkingAreaPosition
    {
        get
        {
            return _robot.LoadingModuleIsBasketAtWorkingAreaPosition;
        }
        set
        {
            _robot.LoadingModuleIsBasketAtWorkingAreaPosition = value;
        }
    }

    /// <summary>
    /// The real path initializes the robot through RoboticManager. The Reset simulation path
    /// touches no hardware: after a pause it calls ChangeStatus with false once per ModuleStatus
    /// value.
    /// </summary>
    public void Initialize()
    {
        SimulateMethod(start: 
            () => 
            {
                RoboticManager.Execute(() => _robot.Initialize());
            },
            simulation: (
                SimulationReference.Reset, 
                () => { 
                    // Blocks the calling thread for 500 ms before the status updates.
                    System.Threading.Thread.Sleep(500); 
                    foreach (var item in Enum.GetValues(typeof(CommonDataEnumTypes.ModuleStatus))) 
                    { 
                        ChangeStatus(false, item);
                    } 
                }
            )
        );
    }

    public void StopAll()
    {
        _robot.StopAll();
    }

    public float ComputeRubyTileZPosition(int r, float slope, float b0)
    {
        return _robot.ComputeRubyTileZPosition(r, slope, b0);
    }

    public int GetRubyPositionParameter()
    {
        return _robot.GetRubyPositionParameter();
    }

    public IRoboticCmd MoveChip(CommonDataEnumTypes.RoboticLocation From, CommonDataEnumTypes.RoboticLocation To, CommonDataEnumTypes.MovementSet movementSet, CommonDataEnumTypes.CallingMode Mode, bool throwException)
    {
        return RoboticManager.Execute<IRoboticCmd>(() => _robot.MoveChip(From, To, movementSet, Mode, throwException));
    }

    /// <summary>
    /// Both the real path and the user-interaction path update the simulated lid sensor before
    /// issuing the robot command.
    /// </summary>
    public IRoboticCmd MoveLid(CommonDataEnumTypes.ThermoID thermo, CommonDataEnumTypes.LidRequest request, CommonDataEnumTypes.CallingMode Mode, bool throwException = false)
    {
        return SimulateMethod(
            () =>
            {
                SetLidSensor(thermo, request);
                return RoboticManager.Execute<IRoboticCmd>(() => _robot.MoveLid(thermo, request, Mode, throwException));
            },
            (
                SimulationReference.UserInteraction,
                () =>
                {
                    // The user-interaction path first drives the device, then waits for the
                    // operator to confirm the lid move through the reset event.
                    Trace.TraceInformation("User Interaction Simulated Method MoveLid", thermo, request, Mode, $"throwException:{throwException}");

                    SetLidSensor(thermo, request);

                    // Run the device command and not the simulated one
                    RoboticManager.Execute<IRoboticCmd>(() => _robot.MoveLid(thermo, request, CommonDataEnumTypes.CallingMode.Nonblocking, throwException));

                    System.Console.WriteLine("*************************************************");
                    System.Console.WriteLine($"Press the \"Lid Next\" button to {request} the cover");
                    // Notifies the reset event owner of which thermo lid and which request is
                    // pending.
                    _simulationResetEvent.NotifyMoveLid(thermo, request);
                    // Reset comes before WaitOne so a Set left over from an earlier lid move
                    // cannot release this wait at once; WaitOne has no timeout, so the thread
                    // stays blocked until the event is set.
                    _simulationResetEvent.LidLockManualResetEvent.Reset();
                    _simulationResetEvent.LidLockManualResetEvent.WaitOne();

                    // An empty command is run so the caller still receives an IRoboticCmd after
                    // the operator has confirmed the lid move.
                    IRoboticCmd cmd = _cmdManager.RunCmd(() => { });
                    return Mode == CommonDataEnumTypes.CallingMode.Blocking ? cmd : _cmdManager.WaitEndCmd(cmd, Timeout.Infinite, throwException: throwException);
                }
            ),
            (
                SimulationReference.Error,
                () => RoboticManager.Execute<IRoboticCmd>(() => MoveLidSimuCmdThrowEx(thermo, request, Mode, throwException))
            )
        );
    }

    public IRoboticCmd MoveToFlyingPosition(CommonDataEnumTypes.CallingMode Mode, bool throwException = false)
    {
        return RoboticManager.Execute<IRoboticCmd>(() => _robot.MoveToFlyingPosition(Mode, throwException));
    }

    public void SaveCurrentPositionInParameters(CommonDataEnumTypes.RoboticLocation locationToSave, bool saveZPosition = true)
    {
        _robot.SaveCurrentPositionInParameters(locationToSave, saveZPosition);
    }

    public void UpdateLocationParameterValue((float X, float Y, float Z) position, CommonDataEnumTypes.RoboticLocation locationToSave, (bool saveX, bool saveY, bool saveZ)? savePosition = null)
    {
        _robot.UpdateLocationParameterValue(position, locationToSave, savePosition);
    }
    public int ComputeAndSaveChipTilesZPositions(CommonDataEnumTypes.ChipType chip, float zB_Position, float zG_Position)
    {
        return _robot.ComputeAndSaveChipTilesZPositions(chip, zB_Position, zG_Position);
    }

    public int ComputeAndSaveChipTilesXYPositions(CommonDataEnumTypes.Tile_XYPosition tile_xyPos, float value)
    {
        return _robot.ComputeAndSaveChipTilesXYPositions(tile_xyPos, value);
    }

    public int ComputeRubyZPositions(float zB_Position, float zG_Position)
    {
        return _robot.ComputeRubyZPositions(zB_Position, zG_Position);
    }

    public int ComputeS4NiOZPositions(float zB_Position, float zG_Position)
    {
        return _robot.ComputeS4NiOZPositions(zB_Position, zG_Position);
    }

    public IRoboticCmd MoveToLidApproachPosition(CommonDataEnumTypes.ThermoID thermo, CommonDataEnumTypes.LidRequest request, CommonDataEnumTypes.CallingMode Mode, bool throwException = false)
    {
        return RoboticManager.Execute<IRoboticCmd>(() => _robot.MoveToLidApproachPosition(thermo, request, Mode, throwException));
    }

    /// <summary>
    /// Reads the local cache, not the robot, unlike GetLidState below. With the two-entry array, a
    /// ThermoID whose integer value is outside 0..1 throws IndexOutOfRangeException.
    /// </summary>
    public CommonDataEnumTypes.LidStatus LidPosition(CommonDataEnumTypes.ThermoID thermo)
    {
        return _lidStatus[(int)thermo];
    }

    /// <summary>
    /// Asks the wrapped robot through RoboticManager instead of the local cache, so the two lid
    /// readings can differ.
    /// </summary>
    public CommonDataEnumTypes.LidStatus GetLidState(CommonDataEnumTypes.ThermoID thermo)
    {
        return RoboticManager.Execute<CommonDataEnumTypes.LidStatus>(() => _robot.GetLidState(thermo));
    }

    public IRoboticCmd GrabAndMoveChipToTile(CommonDataEnumTypes.RoboticLocation From, CommonDataEnumTypes.RoboticLocation To, float zOffsetStart, float zOffsetEnd, CommonDataEnumTypes.CallingMode Mode, bool throwException = false)
    {
        return RoboticManager.Execute<IRoboticCmd>(() => _robot.GrabAndMoveChipToTile(From, To, zOffsetStart, zOffsetEnd, Mode, throwException));
    }

    public IRoboticCmd MoveDropHeldChip(CommonDataEnumTypes.RoboticLocation To, CommonDataEnumTypes.MovementSet movementSet, float zOffsetDropHeld, CommonDataEnumTypes.CallingMode Mode, bool throwException = false)
    {
        return RoboticManager.Execute<IRoboticCmd>(() => _robot.MoveDropHeldChip(To, movementSet, zOffsetDropHeld, Mode, throwException));
    }

    public IRoboticCmd MoveGrabbedChip(CommonDataEnumTypes.RoboticLocation To, CommonDataEnumTypes.MovementSet movementSet, float zOffset, CommonDataEnumTypes.CallingMode Mode, bool throwException = false)
    {
        return RoboticManager.Execute<IRoboticCmd>(() => _robot.MoveGrabbedChip(To, movementSet, zOffset, Mode, throwException));
    }

    public IRoboticCmd PickUpChip(CommonDataEnumTypes.RoboticLocation From, CommonDataEnumTypes.MovementSet movementSet, float zOffsetStart, CommonDataEnumTypes.CallingMode Mode, bool throwException = false)
    {
        return RoboticManager.Execute<IRoboticCmd>(() => _robot.PickUpChip(From, movementSet, zOffsetStart, Mode, throwException));
    }

    public IRoboticCmd GoToLocation(CommonDataEnumTypes.RoboticLocation To, bool approach, CommonDataEnumTypes.CallingMode Mode, bool throwException = false)
    {
        return RoboticManager.Execute<IRoboticCmd>(() => _robot.GoToLocation(To, approach, Mode, throwException));
    }

    public void SetAllAxisMPS(CommonDataEnumTypes.MovementSet moveSet)
    {
        _robot.SetAllAxisMPS(moveSet);
    }

    public (float X, float Y, float Z) GetRoboticLocationPosition(CommonDataEnumTypes.RoboticLocation location)
    {
        return _robot.GetRoboticLocationPosition(location);
    }

    public (float X, float Y, float Z) GetCurrentPositionMm()
    {
        return _robot.GetCurrentPositionMm();
    }

    /// <summary>
    /// Waits through the wrapped robot, not _cmdManager, so any command passed in, including those
    /// made by the simulated lid paths, goes to the robot's own wait.
    /// </summary>
    public IRoboticCmd WaitEndCmd(IRoboticCmd cmd, int timeout, bool throwException = false)
    {
        return RoboticManager.Execute<IRoboticCmd>(() => _robot.WaitEndCmd(cmd, timeout, throwException));
    }

    public void LoadParameters()
    {
        _robot.LoadParameters();
    }

    public event PropertyChangedEventHandler PropertyChanged
    {
        add
        {
            _robot.PropertyChanged += value;
        }
        remove
        {
            _robot.PropertyChanged -= value;
        }
    }

    public void SaveInstrumentStateChipInPinch(bool chipInPinch, CommonDataEnumTypes.RoboticLocation? locationToReturnIfError, float? zOffsetPickUp = null)
    {
        _robot.SaveInstrumentStateChipInPinch(chipInPinch, locationToReturnIfError, zOffsetPickUp);
    }

    public bool GetInstrumentStateChipInPinch(out CommonDataEnumTypes.RoboticLocation? locationToReturnIfError)
    {
        return _robot.GetInstrumentStateChipInPinch(out locationToReturnIfError);
    }

    /// <summary>
    /// The lambda's tuple names differ from the signature's, but tuples convert by position:
    /// sensor1State becomes XHomeSensor, sensor2State YHomeSensor and sensor3State ZHomeSensor.
    /// </summary>
    public (bool XHomeSensor, bool YHomeSensor, bool ZHomeSensor) GetSensorStates()
    {
        return RoboticManager.Execute<(bool sensor1State, bool sensor2State, bool sensor3State)>(() => _robot.GetSensorStates());
    }

    public void SetFeaturesInFault(IManagedException reasom)
    {
        _robot.SetFeaturesInFault(reasom);
    }

    /// <summary>
    /// The robot close request is issued first in every mode; only when the module is simulated is
    /// the simulated sensor then forced to Closed, TC1 setting lid 1 and any other thermo lid 2.
    /// </summary>
    public void CheckAndCloseOpenedLid(CommonDataEnumTypes.ThermoID thermo)
    {
        RoboticManager.Execute(() => _robot.CheckAndCloseOpenedLid(thermo));
        if (!IsModuleInSimulationMode()) return;
        if (thermo == CommonDataEnumTypes.ThermoID.TC1)
        {
            _simulationSensorsUserActions.SetLid1Sensor(CommonDataEnumTypes.LidStatus.Closed);
            return;
        }
        _simulationSensorsUserActions.SetLid2Sensor(CommonDataEnumTypes.LidStatus.Closed);
    }

    /// <summary>
    /// Used by the Error branch of MoveLid. The command's action throws a ManagedException whose
    /// message names the thermo; whether it reaches the caller is decided by _cmdManager and
    /// throwException.
    /// </summary>
    private IRoboticCmd MoveLidSimuCmdThrowEx(CommonDataEnumTypes.ThermoID thermo, CommonDataEnumTypes.LidRequest request, CommonDataEnumTypes.CallingMode Mode, bool throwException = false)
    {
        IRoboticCmd cmd = _cmdManager.RunCmd(
            () =>
            {
                throw new ManagedException((ErrorCodes)ErrorCodesAxisIndex.StaticPositioning, $"Failure of the Thermocycler {thermo} lid");
            }
        );
        return Mode == CommonDataEnumTypes.CallingMode.Blocking ? cmd : _cmdManager.WaitEndCmd(cmd, Timeout.Infinite, throwException: throwException);
    }

    /// <summary>
    /// Returns false at once when _robot is null, so RobotModule_Simulation is not consulted.
    /// </summary>
    private bool IsModuleInSimulationMode() => this._robot != null && RobotModule_Simulation();

    /// <summary>
    /// The real action returns false and the Reset branch returns true, so the result is true only
    /// when SimulateMethod runs the Reset branch; the axis, pinch and sensor callbacks from the
    /// constructor depend on this.
    /// </summary>
    public bool RobotModule_Simulation()
    {
        Func<bool> realCall = () => false;
        return SimulateMethod(
            realCall,
            simulation: 
            (
                SimulationReference.Reset, 
                () => true
            )
        );
    }

    /// <summary>
    /// Plain forward; the out value comes unchanged from the wrapped robot.
    /// </summary>
    public void GetZOffsetDropHeldChip(out float? zOffset) => _robot.GetZOffsetDropHeldChip(out zOffset);

    /// <summary>
    /// TC1 maps to lid 1; every other ThermoID falls through to lid 2. The request is written to
    /// the simulated sensor as given, without waiting for any movement.
    /// </summary>
    private void SetLidSensor(CommonDataEnumTypes.ThermoID thermo, CommonDataEnumTypes.LidRequest request)
    {
        if (thermo == CommonDataEnumTypes.ThermoID.TC1)
        {
            _simulationSensorsUserActions.SetLid1Sensor(request);
            return;
        }
        _simulationSensorsUserActions.SetLid2Sensor(request);
    }
}
