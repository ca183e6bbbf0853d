using CommonException;
using CommonException.Data;
using CommunicationPocos;
using Utility;
using Robotic.BoardCommunication;
using Robotic.RoboticCommand;

namespace Robotic.Optical
{
    /// <summary>
    /// Interface of the LEDs control module
    /// </summary>
    /// <remarks>This module drives one camera and three leds modules, one for each camera (LedB and LedG) and one for the camera LedA<br/>
    /// It also controls the white led present in the Optical unit.<br/>
    /// Please try avoiding the use of board commands to written clear methods usable in simulation mode.</remarks>
    public interface ILedsBlock:ISubModule
    {

        /// <summary>
        /// Board link used for LED commands. It is settable so the owner can inject it.
        /// </summary>
        IBoardDriver LedsBoardDriver { get; set; }

        /// <summary>
        /// Driver of the axis that carries the LEDs into position.
        /// </summary>
        IAxisDriver LedsAxisDriver { get; }
        /// <summary>
        /// Set once the LED warmup has completed. WarmupEnded is raised at that point.
        /// </summary>
        bool WarmupDone { get; set; }

        /// <summary>
        /// True while the LED temperature is outside the range given by GetLedsTemperaturesRange.
        /// </summary>
        bool IsLedTemperatureOutOfRange { get; set; }

        event Action WarmupEnded;
        /// <summary>
        /// The error code is nullable, so a status change with no error can also be reported.
        /// </summary>
        event Action<ErrorCodes?> LedTemperatureStatusChanged;

        /// <summary>
        /// Event Raised when exeption occurs
        /// </summary>
        event Action<IManagedException> ManagedExceptionOccured;

        /// <summary>
        /// Raised when the white LED is switched off.
        /// </summary>
        event Action WhiteLedSwitchOff;

        /// <summary>
        /// Read led features from parameter file
        /// </summary>
        public Dictionary<CommonDataEnumTypes.FlashLedsID, LedFeatures> LedsFeatures { get; }

        /// <summary>
        /// Get backlash compensation
        /// </summary>
        float BacklashCompensation { get; }

        /// <summary>
        /// Shared settings for the LED position auto adjustment.
        /// </summary>
        public AutoAdjustLedsPositionsCommonParameters AutoAdjustLedsPositionsCommonParams { get; }

        /// <summary>
        /// Shared settings for the LED current auto adjustment.
        /// </summary>
        public AutoAdjustLedsCurrentsCommonParameters AutoAdjustLedsCurrentsCommonParams { get; }

        /// <summary>
        /// Function to set system into simulation mode
        /// </summary>
        public Func<bool> IsParentModuleSimulated { get; set; }

        /// <summary>
        /// Call these before moving or flashing the LEDs.
        /// </summary>
        void InitializeLedTemperature();
        void InitializeLedAxis();
        /// <summary>
        /// Turns the LED temperature regulation on or off.
        /// </summary>
        void SetLedsTemperatureRegulation(bool regulationActive);
        (float Temperature, bool Status) GetLedsTemperatures();

        (float Min, float Max) GetLedsTemperaturesRange();

        /// <summary>
        /// State of the LED (indexG, indexFluo, indexAutofocusLedA, indexAutofocusLedB, indexBright)
        /// </summary>
        public CommonDataEnumTypes.OpticalLedsHwIndexPositions LastMoveHwLedPos { get; set; }

        /// <summary>
        /// Getter LEDs features
        /// </summary>
        /// <returns></returns>
        public Dictionary<CommonDataEnumTypes.FlashLedsID, LedFeatures> GetLedsFeatures();

        /// <summary>
        /// Current LED axis position, in millimetres.
        /// </summary>
        float GetCurrentPositionMm();

        /// <summary>
        /// Move given led to camera position
        /// </summary>
        /// <param name="LedID"> LED identifier </param>
        /// <param name="Mode">Mode to use for robotic command (blocking, non-blocking ...) </param>
        /// <remarks>
        /// Camera position is always a lower value as reference camera position
        /// Except for illumination led : there should not be any camera position
        /// </remarks>
        IRoboticCmd MoveLedOnCamera(CommonDataEnumTypes.FlashLedsID LedID, CommonDataEnumTypes.CallingMode Mode = CommonDataEnumTypes.CallingMode.Blocking, bool throwException = false);

        /// <summary>
        /// Move given led to given position
        /// </summary>
        /// <param name="LedID"> LED identifier </param>
        /// <param name="AxisPosition"> Mechanical position of the LED </param>
        /// <param name="Mode">Mode to use for robotic command (blocking, non-blocking ...) </param>
        IRoboticCmd MoveLedOnPosition(CommonDataEnumTypes.FlashLedsID LedID, float  AxisPosition, CommonDataEnumTypes.CallingMode Mode = CommonDataEnumTypes.CallingMode.Blocking, bool throwException = false);

        /// <summary>
        /// Send message to the board
        /// </summary>
        /// <param name="flashTime">Flash time used during the measure</param>
        /// <param name="currentLed"> Current to be sent to the currently powered led module</param>
        void TrigSignalForCamera(double flashTime, int currentLed,CommonDataEnumTypes.FlashLedsID? LedID=null);

        /// <summary>
        ///  Check is end of pulse is received from board
        /// </summary>
        bool IsFlashPulseTerminated();

        /// <summary>
        /// Wait for the end of pulse received from board
        /// </summary>
        void WaitFlashPulseTerminated();

        /// <summary>
        /// Switch Led ON or off
        /// </summary>
        /// <param name="ON"></param>
        void SetWhiteLed(bool ON);

        /// <summary>
        /// Get Led position Parameter for the wanted Led
        /// </summary>
        /// <param name="LedID"></param>
        /// <returns></returns>
        float GetLedPositionParameter(CommonDataEnumTypes.FlashLedsID LedID);

        /// <summary>
        /// Get Led gain parameter foor the wanted Led
        /// </summary>
        /// <param name="LedID"></param>
        /// <returns></returns>
        int GetLedGainParameter(CommonDataEnumTypes.FlashLedsID LedID);

        /// <summary>
        /// Get Led flash time for the wanted Led
        /// </summary>
        /// <param name="LedID"></param>
        /// <returns></returns>
        double GetLedFlashTimeParameter(CommonDataEnumTypes.FlashLedsID LedID);

        /// <summary>
        /// White LED settings, kept apart from the per-LED flash parameters.
        /// </summary>
        int GetWhiteLedGainParameter();
        double GetWhiteLedExposureParameter();

        /// <summary>
        /// Save in parameters file current Led position
        /// </summary>
        /// <param name="LedID">Led to save</param>
        void SaveCurrentLedPositionInParameters(CommonDataEnumTypes.FlashLedsID LedID);

        /// <summary>
        /// Persists the current value for one LED.
        /// </summary>
        void SaveLEDCurrentInParameters(CommonDataEnumTypes.FlashLedsID LedID , int current);

        /// <summary>
        /// Override position paramater value to the given value
        /// </summary>
        /// <param name="position">new position of the led</param>
        /// <param name="LedID">led to modify the position</param>
        void OverrideLedPositionParameterValue(float position, CommonDataEnumTypes.FlashLedsID LedID);

        /// <summary>
        /// Simulation flag of the optical submodule
        /// </summary>
        /// <returns> true if the submodule is in simulation, false instead </returns>
        bool LedsBlock_Simulation();

        /// <summary>
        /// Load parameters for the LEDsBlock module
        /// </summary>
        void LoadLedsBlockParameters();

        /// <summary>
        /// selectedLed is nullable here, as in TrigSignalForCamera. dateTime stamps the saved
        /// values.
        /// </summary>
        bool CheckAndSaveCurrents(double flashTime, int currentLed, CommonDataEnumTypes.FlashLedsID? selectedLed, DateTime dateTime);

        /// <summary>
        /// Start and stop must be paired so no monitoring is left running.
        /// </summary>
        void StartLedTemperatureMonitoring();
        void StopLedTemperatureMonitoring();

        /// <summary>
        /// Reloads the parameters of this submodule.
        /// </summary>
        void LoadParameters();
    }
}
