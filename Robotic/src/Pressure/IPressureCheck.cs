using CommonData.Managers.XMLParser;
using CommonException;
using CommonException.Data;
using CommonData.Managers;
using CommunicationPocos;
using DalFacade;
using Utility;

namespace Robotic.Pressure
{
    /// <summary>
    /// Used to check Robotic pressure parameters
    /// </summary>
    /// <remarks>
    /// Only pressure parameters are to be taken from Robotic pressure block module
    /// Try avoiding parsing of every other parameters from other subsystem module such as :
    /// - Optical
    /// - Loading
    /// - Robot
    /// - Pressure
    /// </remarks>
    /// 
    public interface IPressureCheck : ISubModule
    {

        /// <summary>
        /// Function to set system into simulation mode
        /// </summary>
        public Func<bool> IsParentModuleSimulated { get; set; }

        /// <summary>
        /// Event raised if internal temperature is blocking.
        /// </summary>
        event Action<ErrorCodes?> InternalTemperatureStatusChanged;

        /// <summary>
        /// When set, the internal temperature status event is raised even if the status has not
        /// changed.
        /// </summary>
        public bool ForceInvokeInternalTemperatureStatusChange { get; set; }

        /// <summary>
        /// Wait for pressure on tank
        /// </summary>
        /// <param name="minPressureToReach">Pressure to be reached (mmHg value </param>
        /// <param name="timeOut_ms">Maximum time to wait (ms value) </param>
        /// <returns>true if timeout has expired with error , false if pressure has been reached within expected time </returns>
        bool CheckAndWaitTankPressureToReach(float minPressureToReach, int timeOut_ms);

        /// <summary>
        /// Check if Tank Pressure is Low
        /// </summary>
        bool CheckTankPressureIsAboveThreshold(float threshold, bool throwException=true);

        /// <summary>
        /// Check Pump Operation time of board
        /// </summary>
        void CheckPumpOperationTime();

        /// <summary>
        /// Check Thermocyclers calibration 
        /// </summary>
        void CheckThermocyclersCalibrationMatchesParameters();

        /// <summary>
        /// Check Internal temperature
        /// </summary>
        void CheckInternalTemperature();

        /// <summary>
        /// Load parameters from local file
        /// </summary>
        void LoadParameters();

    }
}
