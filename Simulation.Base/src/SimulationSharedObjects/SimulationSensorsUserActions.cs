/*
 * Holds the simulated state of the insertion-area, lid, lid-lock and door sensors and announces
 * every change through SensorsModified with all ten values at once. Each property setter and each
 * Set method changes fields and then raises the event, so subscribers always get a full snapshot
 * rather than only the value that changed. The case methods write the backing fields directly, so
 * a change to two or three sensors raises a single event instead of one per sensor.
 */
using System;

namespace Simulation.Base.SimulationSharedObjects;

public class SimulationSensorsUserActions : ISimulationSensorsUserActions
{
    private bool _externalSensor;
    public bool ExternalSensor
    {
        get => _externalSensor;
        // The setter raises SensorsModified even when the new value equals the old one.
        set { _externalSensor = value;
            NotifySensorsModified(); }
    }
    private bool _flapSensor;
    public bool FlapSensor
    {
        get => _flapSensor;
        set { _flapSensor = value;
            NotifySensorsModified(); }
    }

    private bool _internalSensor;
    public bool InternalSensor
    {
        get => _internalSensor;
        set { _internalSensor = value;
            NotifySensorsModified(); }
    }
    private CommonDataEnumTypes.LidStatus _closedLid1Sensor;
    public CommonDataEnumTypes.LidStatus ClosedLid1Sensor
    {
        get => _closedLid1Sensor;
        set { _closedLid1Sensor = value;
            NotifySensorsModified(); }
    }

    private CommonDataEnumTypes.LidStatus _closedLid2Sensor;
    public CommonDataEnumTypes.LidStatus ClosedLid2Sensor
    {
        get => _closedLid2Sensor;
        set { _closedLid2Sensor = value;
            NotifySensorsModified(); }
    }

    private CommonDataEnumTypes.LidLockStatus _lockedLid1Sensor;
    public CommonDataEnumTypes.LidLockStatus LockedLid1Sensor
    {
        get => _lockedLid1Sensor;
        set { _lockedLid1Sensor = value;
            NotifySensorsModified(); }
    }
    private CommonDataEnumTypes.LidLockStatus _lockedLid2Sensor;
    public CommonDataEnumTypes.LidLockStatus LockedLid2Sensor
    {
        get => _lockedLid2Sensor;
        set { _lockedLid2Sensor = value;
            NotifySensorsModified(); }
    }

    private CommonDataEnumTypes.LidUnlockStatus _unlockedLid1Sensor;
    public CommonDataEnumTypes.LidUnlockStatus UnlockedLid1Sensor
    {
        get => _unlockedLid1Sensor;
        set { _unlockedLid1Sensor = value;
            NotifySensorsModified(); }
    }

    private CommonDataEnumTypes.LidUnlockStatus _unlockedLid2Sensor;
    public CommonDataEnumTypes.LidUnlockStatus UnlockedLid2Sensor
    {
        get => _unlockedLid2Sensor;
        set { _unlockedLid2Sensor = value;
            NotifySensorsModified(); }
    }

    private CommonDataEnumTypes.DoorStatus _unlockedDoorSensor;
    public CommonDataEnumTypes.DoorStatus UnlockedDoorSensor
    {
        get => _unlockedDoorSensor;
        set
        {
            _unlockedDoorSensor = value;
            NotifySensorsModified();
        }
    }

    /// <summary>
    /// The argument order is internal, flap, external, then lid 1 and lid 2 closed, locked and
    /// unlocked, then door. This differs from the declaration order of the properties, so handlers
    /// must follow this order.
    /// </summary>
    public event Action<bool, bool, bool, CommonDataEnumTypes.LidStatus, CommonDataEnumTypes.LidStatus, CommonDataEnumTypes.LidLockStatus, CommonDataEnumTypes.LidLockStatus, CommonDataEnumTypes.LidUnlockStatus, CommonDataEnumTypes.LidUnlockStatus, CommonDataEnumTypes.DoorStatus>? SensorsModified;

    /// <summary>
    /// The starting insertion-area state (external false, flap true, internal false) is the same
    /// one SetInsertAreaSensorsInCase5InsertionAreaEmpty sets. Both lids start Closed and NotLocked
    /// with unlock status Unlocked, and the door starts Locked. No event is raised here.
    /// </summary>
    public SimulationSensorsUserActions()
    {
        _externalSensor = false;
        _flapSensor = true;
        _internalSensor = false;
        _closedLid1Sensor = CommonDataEnumTypes.LidStatus.Closed;
        _closedLid2Sensor = CommonDataEnumTypes.LidStatus.Closed;
        _lockedLid1Sensor = CommonDataEnumTypes.LidLockStatus.NotLocked;
        _lockedLid2Sensor = CommonDataEnumTypes.LidLockStatus.NotLocked;
        _unlockedLid1Sensor = CommonDataEnumTypes.LidUnlockStatus.Unlocked;
        _unlockedLid2Sensor = CommonDataEnumTypes.LidUnlockStatus.Unlocked;
        _unlockedDoorSensor = CommonDataEnumTypes.DoorStatus.Locked;
    }

    public void NotifySensorsModified()
    {
        // The values are read through the properties, so a handler sees the fields as they are
        // after the caller's change.
        SensorsModified?.Invoke(
            InternalSensor,
            FlapSensor,
            ExternalSensor,
            ClosedLid1Sensor,
            ClosedLid2Sensor,
            LockedLid1Sensor,
            LockedLid2Sensor,
            UnlockedLid1Sensor,
            UnlockedLid2Sensor,
            UnlockedDoorSensor);
    }

    /// <summary>
    /// The flap sensor keeps its current value; only external and internal change.
    /// </summary>
    public void SetInsertAreaSensorsInCase2or8NctInRetrievePosition()
    {
        _externalSensor = true;
        _internalSensor = false;
        NotifySensorsModified();
    }

    public void SetInsertAreaSensorsInCase4NctInserted()
    {
        _externalSensor = false;
        _flapSensor = false;
        _internalSensor = true;
        NotifySensorsModified();
    }

    public void SetInsertAreaSensorsInCase5InsertionAreaEmpty()
    {
        _externalSensor = false;
        _flapSensor = true;
        _internalSensor = false;
        NotifySensorsModified();
    }

    public void SetInsertAreaSensorsInCase6NctInInsertionAreaFromLift()
    {
        _externalSensor = false;
        _flapSensor = true;
        _internalSensor = true;
        NotifySensorsModified();
    }

    public void SetInsertAreaSensorsInCase8NctInRetrievePositionFromLift()
    {
        _externalSensor = true;
        _flapSensor = true;
        _internalSensor = false;
        NotifySensorsModified();
    }

    /// <summary>
    /// As in the retrieve-position case, the flap keeps its current value; external goes false and
    /// internal goes true.
    /// </summary>
    public void SetInsertAreaSensorsAfterPushBackFromRetrieve()
    {
        _externalSensor = false;
        _internalSensor = true;
        NotifySensorsModified();
    }

    /// <summary>
    /// Sets all three insertion-area sensors to false, a combination that none of the other case
    /// methods produces.
    /// </summary>
    public void SetInsertAreaSensorsInErronenousSituation()
    {
        _externalSensor = false;
        _flapSensor = false;
        _internalSensor = false;
        NotifySensorsModified();
    }

    /// <summary>
    /// Sets any combination at once with one event; for example, (true, true, false) gives the same
    /// state as SetInsertAreaSensorsInCase8NctInRetrievePositionFromLift.
    /// </summary>
    public void SetInsertAreaSensors(bool externalSensor, bool flapSensor, bool internalSensor)
    {
        _externalSensor = externalSensor;
        _flapSensor = flapSensor;
        _internalSensor = internalSensor;
        NotifySensorsModified();
    }

    public void SetLid1Sensor(CommonDataEnumTypes.LidStatus closedLid1Sensor)
    {
        _closedLid1Sensor = closedLid1Sensor;
        NotifySensorsModified();
    }

    public void SetLid2Sensor(CommonDataEnumTypes.LidStatus closedLid2Sensor)
    {
        _closedLid2Sensor = closedLid2Sensor;
        NotifySensorsModified();
    }

    /// <summary>
    /// ToLidStatus maps the request to a status before the LidStatus overload stores it.
    /// </summary>
    public void SetLid1Sensor(CommonDataEnumTypes.LidRequest request)
    {
        SetLid1Sensor(ToLidStatus(request));
    }

    public void SetLid2Sensor(CommonDataEnumTypes.LidRequest request)
    {
        SetLid2Sensor(ToLidStatus(request));
    }

    private static CommonDataEnumTypes.LidStatus ToLidStatus(CommonDataEnumTypes.LidRequest request)
    {
        // Only Close maps to Closed; every other request value maps to NotClosed.
        return request == CommonDataEnumTypes.LidRequest.Close
            ? CommonDataEnumTypes.LidStatus.Closed
            : CommonDataEnumTypes.LidStatus.NotClosed;
    }

    /// <summary>
    /// The locked and unlocked statuses are stored together, so one event carries both readings for
    /// lid 1.
    /// </summary>
    public void SetLidLock1Sensors(CommonDataEnumTypes.LidLockStatus locked, CommonDataEnumTypes.LidUnlockStatus unlocked)
    {
        _lockedLid1Sensor = locked;
        _unlockedLid1Sensor = unlocked;
        NotifySensorsModified();
    }

    public void SetLidLock2Sensors(CommonDataEnumTypes.LidLockStatus locked, CommonDataEnumTypes.LidUnlockStatus unlocked)
    {
        _lockedLid2Sensor = locked;
        _unlockedLid2Sensor = unlocked;
        NotifySensorsModified();
    }

    /// <summary>
    /// Stores the door status in the field behind UnlockedDoorSensor and raises the event.
    /// </summary>
    public void SetLockedUnlockedDoorSensor(CommonDataEnumTypes.DoorStatus status)
    {
        _unlockedDoorSensor = status;
        NotifySensorsModified();
    }
}
