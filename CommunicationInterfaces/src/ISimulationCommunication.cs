using CommunicationPocos;
using CommonDataEnumTypes;
using System;

namespace CommunicationInterfaces
{
    /// <summary>
    /// Contract for the simulation tools. These calls inject sensor states, barcodes, user actions
    /// and faults into the simulated instrument. It does not extend ICommunicationModule.
    /// </summary>
    public interface ISimulationCommunication
    {
        #region commands

        /// <summary>
        /// Reloads the simulation and returns its state.
        /// </summary>
        SimulationCommunicationPoco ReloadSimulation();
        /// <summary>
        ///  Update the simulation toolbox
        /// </summary>
        public void UpdateSimulation(SimulationUpdatePoco updateSimulation);

        /// <summary>
        /// Go to next step in lid Closing 
        /// Function
        /// </summary>
        public void MoveLidNextStep();

        /// <summary>
        /// get if We are waiting for user action for close Lid sequence
        /// </summary>
        /// <returns>true or false</returns>
        bool GetCurrentWaitingUserActionForMoveLid();


        /// <summary>
        /// Cleanup instrument data
        /// </summary>
        public void CleanupInstrumentData();

        /// <summary>
        /// Insert NCT
        /// </summary>
        public void InsertNCT();

        /// <summary>
        /// Get Nct From Instrument
        /// </summary>
        public void RetrieveNctByUser();

        /// <summary>
        /// Push back NCT by user to instrument
        /// </summary>
        public void PushBackNctByUser();

        /// <summary>
        /// Send Barcodes
        /// </summary>
        public void SendBarcodes(NCTPoco nct);

        /// <summary>
        /// Raise OCD
        /// </summary>
        public void SendRaiseOCDEvent(RoboticAxisID axis);


        /// <summary>
        /// get if We are waiting for user action for the loader
        /// </summary>
        bool GetCurrentWaitingUserActionForLoader();
        /// <summary>
        /// Check if thereis NCT In Out place
        /// </summary>
        bool IsThereNctInRetrievePosition();

        /// <summary>
        /// Go to next step in Loading Nct 
        /// Function
        /// </summary>
        void LoaderNextStep();

        /// <summary>
        /// get instrumnet nct
        /// </summary>
        /// <param name="location"></param>
        NCTPoco GetBarCodesOnLocation(LoaderLocation location);

        /// <summary>
        /// Refresh Sensors gui on loader
        /// </summary>
        void RefreshSensorsGui();

        #endregion
        #region Sensors

        /// <summary>
        /// empty insertion area in case of primary insertion
        /// </summary>
        void SetInsertAreaSensorsInCase5InsertionAreaEmpty();

        /// <summary>
        /// set insert area sensors in case of NCT is inserted
        /// </summary>
        void SetInsertAreaSensorsInCase4NctInserted();

        /// <summary>
        /// set insert area sensors in case of primary instertion
        /// </summary>
        void SetInsertAreaSensorsInCase2or8NctInRetrievePosition();

        /// <summary>
        /// take from lift to isnertion area Sensor status
        /// </summary>
        void SetInsertAreaSensorsInCase8NctInRetrievePositionFromLift();

        /// <summary>
        /// take from Inertion area to the lift [Sensor statuts]
        /// </summary>
        void SetInsertAreaSensorsInCase6NctInInsertionAreaFromLift();

        /// <summary>
        /// set Sensors after pus back from retrieve
        /// </summary>
        void SetInsertAreaSensorsAfterPushBackFromRetrieve();

        /// <summary>
        /// set insert area sensors
        /// </summary>
        void SetInsertAreaSensors(Boolean externalSensor, Boolean flapSensor, Boolean internalSensor);

        /// <summary>
        /// Set the state of the Lid sensors (SNS-TC1-CLOSED-LID, SNS-TC2-CLOSED-LID)
        /// </summary>
        /// <param name="closedLid1Sensor">Lid 1 sensor LID_UNCLOSED, LID_CLOSED</param>
        /// <param name="closedLid2Sensor">Lid 2 sensor LID_UNCLOSED, LID_CLOSED</param>
        void SetClosedLidSensors(LidStatus closedLid1Sensor, LidStatus closedLid2Sensor);

        /// <summary>
        /// Set the state of the Lid sensors (SNS-TC1-UNLOCKED-LID, SNS-TC2-UNLOCKED-LID, SNS-TC1-LOCKED-LID, SNS-TC2-LOCKED-LID)
        /// </summary>
        /// <param name="lockTC1">Lid 1 sensor LOCK_UNKNOWN, LID_LOCKED, LID_LOCKING</param>
        /// <param name="lockTC2">Lid 2 sensor LOCK_UNKNOWN, LID_LOCKED, LID_LOCKING</param>
        /// <param name="unlockTC1">Lid 1 sensor UNLOCK_UNKNOWN, LID_UNLOCKED, LID_UNLOCKING</param>
        /// <param name="unlockTC2">Lid 2 sensor UNLOCK_UNKNOWN, LID_UNLOCKED, LID_UNLOCKING</param>
        void SetLockedUnlockedLidSensors(LidLockStatus lockTC1, LidLockStatus lockTC2,
                                                     LidUnlockStatus unlockTC1, LidUnlockStatus unlockTC2);

        /// <summary>
        /// Set the state of the door sensor (SNS-DOOR-STATE)
        /// </summary>
        /// <param name="status">door status: DOOR_CLOSED, DOOR_OPENING, DOOR_UNKNOWN, DOOR_CLOSING, DOOR_OPENED</param>
        void SetLockedUnlockedDoorSensor(DoorStatus status);

        /// <summary>
        /// Notify that the instrument makes communication with SimulationTools software
        /// </summary>
        /// <param name="connected">True if SimulationTools is connected</param>
        void SimulationToolsConnection(Boolean connected);
        #endregion
        #region Events
        /// <summary>
        /// Raised when the simulation waits for the user to move a chip from the loader slot.
        /// </summary>
        public event Action<LoaderLocation> NotifyUserToMoveNctFromLoaderToWt;
        /// <summary>
        /// Raised when the simulation waits for the user to move a chip back to the loader slot.
        /// </summary>
        public event Action<LoaderLocation> NotifyUserToMoveNctFromWtToLoader;
        /// <summary>
        /// Raised when the simulation waits for the user to move a lid; MoveLidNextStep continues
        /// the sequence.
        /// </summary>
        public event Action<string> NotifyUserMoveLid;
        /// <summary>
        /// Raised when the simulation waits for the user to retrieve a chip.
        /// </summary>
        public event Action NotifyUserToRetrieveNct;
        /// <summary>
        /// Raised when the simulation requests barcodes, which are supplied through SendBarcodes.
        /// </summary>
        public event Action NotifyUserBarcodeRequest;
        /// <summary>
        /// Raised when the simulated sensors change.
        /// </summary>
        public event Action<SimulationSensorsPoco> NotifyUserSensorsChanged;
        #endregion

        #region Robotic fault injection
        /// <summary>
        /// Injects the given robotic error code into the simulation.
        /// </summary>
        void InjectErrorCode(uint errorCode);
        /// <summary>
        /// Returns the list of robotic faults available for injection.
        /// </summary>
        RoboticFaultsPoco GetRoboticFaultList();
        #endregion
    }
}
