namespace Simulation.Base.SimulationSharedObjects;

using System;
using CommonDataEnumTypes;

/// <summary>
/// Classes inheriting from this interface share attributes concerning status of Insert Area Sensors.
/// </summary>
public interface ISimulationSensorsUserActions
{
    bool ExternalSensor { get; set; }

    bool FlapSensor { get; set; }

    bool InternalSensor { get; set; }

    LidStatus ClosedLid1Sensor { get; set; }

    LidStatus ClosedLid2Sensor { get; set; }

    LidLockStatus LockedLid1Sensor { get; set; }

    LidLockStatus LockedLid2Sensor { get; set; }

    LidUnlockStatus UnlockedLid1Sensor { get; set; }

    LidUnlockStatus UnlockedLid2Sensor { get; set; }

    DoorStatus UnlockedDoorSensor { get; set; }

    /// <summary>
    /// Each preset sets the insert area sensors to match the case named in the method.
    /// </summary>
    void SetInsertAreaSensorsInCase5InsertionAreaEmpty();

    void SetInsertAreaSensorsInCase4NctInserted();

    void SetInsertAreaSensorsInCase2or8NctInRetrievePosition();

    void SetInsertAreaSensorsInCase8NctInRetrievePositionFromLift();

    void SetInsertAreaSensorsInCase6NctInInsertionAreaFromLift();

    void SetInsertAreaSensorsAfterPushBackFromRetrieve();

    /// <summary>
    /// Sets a sensor combination that matches no valid insert area state.
    /// </summary>
    void SetInsertAreaSensorsInErronenousSituation();

    void SetLid1Sensor(LidStatus closedLid1Sensor);

    void SetLid2Sensor(LidStatus closedLid2Sensor);

    /// <summary>
    /// Sets the lid sensor to the end state of a lid move request: Close gives Closed, Open gives
    /// NotClosed.
    /// </summary>
    void SetLid1Sensor(LidRequest request);

    void SetLid2Sensor(LidRequest request);

    /// <summary>
    /// Lock and unlock sensors are set together so they cannot be left in contradiction by separate
    /// calls.
    /// </summary>
    void SetLidLock1Sensors(LidLockStatus locked, LidUnlockStatus unlocked);

    void SetLidLock2Sensors(LidLockStatus locked, LidUnlockStatus unlocked);

    void SetInsertAreaSensors(bool externalSensor, bool flapSensor, bool internalSensor);

    void SetLockedUnlockedDoorSensor(DoorStatus status);

    /// <summary>
    /// Raises SensorsModified with the current sensor values.
    /// </summary>
    void NotifySensorsModified();

    /// <summary>
    /// Arguments: internal, flap and external sensors, lids 1 and 2 closed, locked, then unlocked,
    /// then the door.
    /// </summary>
    event Action<bool, bool, bool, LidStatus, LidStatus, LidLockStatus, LidLockStatus, LidUnlockStatus,
        LidUnlockStatus, DoorStatus> SensorsModified;
}
