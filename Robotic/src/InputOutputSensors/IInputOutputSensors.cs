/*
 * Reads the insert area, door, lid and thermo sensors and drives solenoid valves through four
 * board drivers. Each simulation check is supplied as a Func<bool>, so it is evaluated every time
 * it is called rather than fixed when the object is set up.
 */
using System;
using CommonDataEnumTypes;
using Robotic.BoardCommunication;

namespace Robotic.InputOutputSensors
{
    /// <summary>
    /// The explicit values 0 and 1 keep Inactive and Active stable even if the members are
    /// reordered.
    /// </summary>
    public enum OutputStates
    {
        Inactive = 0,
        Active = 1
    }

    /// <summary>
    /// Each valve has an explicit number, so inserting a new member does not shift the numbers of
    /// the existing ones.
    /// </summary>
    public enum SolenoidValves
    {
        LidLockTC1 = 0,
        LidLockTC2 = 1,
        ClosePinch = 2
    }

    /// <summary>
    /// Access to all kind of sensors (Doors, Lids, External IMF, internal IMF, Pinch)
    /// </summary>
    public interface IInputOutputSensors
    {
        //access to some CONFIGURATION values
        Func<bool> IsLoadingModuleSimulated { get; set; }
        Func<bool> IsRobotModuleSimulated { get; set; }
        Func<bool> IsTC1ModuleSimulated { get; set; }
        Func<bool> IsTC2ModuleSimulated { get; set; }
        Func<bool> IsDoorModuleSimulated { get; set; }


        /// <summary>
        /// Because this is nullable, it can hold no ThermoID at all as well as a single one.
        /// </summary>
        ThermoID? DisabledThermocycler { get; set; }


        //accessible properties
        IBoardDriver LoadingPressureBoardDriver { get; set; }
        IBoardDriver RobotBoardDriver { get; set; }
        IBoardDriver TC1BoardDriver { get; set; }
        IBoardDriver TC2BoardDriver { get; set; }


        bool ExternalSensor { get; }
        bool FlapSensor { get; }
        bool InternalSensor { get; }

        LidStatus ClosedLid1Sensor { get; }
        LidStatus ClosedLid2Sensor { get; }
        LidLockStatus LockedLid1Sensor { get; }
        LidLockStatus LockedLid2Sensor { get; }
        LidUnlockStatus UnlockedLid1Sensor { get; }
        LidUnlockStatus UnlockedLid2Sensor { get; }


        DoorStatus UnlockedDoorSensor { get; }

        //Reading methods
        void ReadInsertAreaAndDoorSensors(bool force = false);
        void ReadLidSensors();
        void ReadThermoSensors(ThermoID thermo);
        void UnlockedDoor(int delay);
        /// <summary>
        /// Both valve methods take a SolenoidValves member, so only the three valves named in that
        /// enum can be addressed here.
        /// </summary>
        bool IsSolenoidValveActive(SolenoidValves SV);
        void SetSolenoidValveOutput(SolenoidValves SV, bool setActive);
        void GetInOutTemperaturesFromBoard();
        float ReadInternalTemperature();

        void LoadParameters();
    }
}
