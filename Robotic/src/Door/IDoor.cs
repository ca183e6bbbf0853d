/*
 * A door module whose callers start and stop monitoring, read DoorStatus and IsOpened, and
 * subscribe to DoorStatusChanged for changes and to ManagedExceptionOccured for faults.
 */
using System;
using CommonDataEnumTypes;
using CommonException;

namespace Robotic.Door
{
    public interface IDoor
    {
        DoorStatus DoorStatus { get; }
        bool IsOpened { get; }

        void StartMonitoring();
        void StopMonitoring();
        void Open();
        bool DoorModule_Simulation();
        event Action<DoorStatus> DoorStatusChanged;
        event Action<IManagedException> ManagedExceptionOccured;

        void LoadParameters();
    }
}
