using System;
using CommonData.EnumTypes;
using CommonDataEnumTypes;
using CommonException.Data;
using Robotic.RoboticCommand;
using CommonData.Data;
using Utility;

namespace Robotic.BoardCommunication
{
    /// <summary>
    /// Encapsulate a command to an axisdriver.
    /// There are two types of axis driver :
    ///     - L6470 driver
    ///     - later driver types ???? in a far future
    /// Each board could contain one or several axis driver
    /// </summary>
    public interface IAxisDriver
    {
        #region Properties

        /// <summary>
        /// Gets and sets axis identifier (never mould!!! the value given in instrument configuration!!!!)
        /// </summary>
        RoboticAxisID AxisID { get; set; }

        /// <summary>
        /// Gets the axis identifier in the firmware
        /// </summary>
        ushort AxisFirmRef { get; }

        /// <summary>
        /// Gets or sets the AxisName
        /// Is set with the AxisID in the instrcfgdb file when building the object
        /// </summary>
        string AxisName { get; set; }

        /// <summary>
        /// Gets or sets if the move must re-try when static error detection
        /// </summary>
        bool AbsMoveRetryOnStaticError { get; set; }

        /// <summary>
        /// Gets if the driver is in high impedance state (but not the last freewheel command)
        /// Returns null if not able to know the state of the driver
        /// </summary>
        bool? AxisFreeWheel { get; }

        /// <summary>
        /// Gets if Position of the axis is OK
        /// </summary>
        bool AxisPositionOK { get; }

        /// <summary>
        /// Gets or sets default command timeout in ms
        /// high time out  to let axis time to finish the movement that can be long
        /// </summary>
        int CmdDefaultTimeOut { get; set; }

        /// <summary>
        /// Gets absolute position of axis after HomeSearch
        /// </summary>
        int InitialPosMicroSteps { get; }

        /// <summary>
        /// Gets or sets the board driver the axis belongs to
        /// </summary>
        IBoardDriver BoardDriver { get; set; }

        /// <summary>
        /// Gets or sets the parent module
        /// </summary>
        IModuleBase Module { get; set; }

        /// <summary>
        /// Base error code used to compute command error code
        /// </summary>
        ErrorCodes ErrorCodeBase { get; set; }

        /// <summary>
        /// Gets or sets the microsteps value
        /// </summary>
        ushort MicrostepsValue { get; set; }

        /// <summary>
        /// Gets or sets the full step value used for unit conversion
        /// </summary>
        uint UnitConversionFullStepValue { get; set; }

        /// <summary>
        /// Gets or sets the mm value used for unit conversion
        /// </summary>
        uint UnitConversionMMValue { get; set; }

        /// <summary>
        /// Gets or sets the function telling whether the parent module is simulated
        /// </summary>
        Func<bool> IsParentModuleSimulated { get; set; }
        #endregion Properties

        #region Public functions

        /// <summary>
        /// Sets the axisFirmRef
        /// </summary>
        /// <param name="value">Firm reference of the axis</param>
        void SetAxisFirmRef(RoboticAxisFirmRef value);

        /// <summary>
        /// Sets AxisfirmRef, AxisName and reads the instrument config db
        /// </summary>
        void LoadAxisParameters();

        /// <summary>
        /// Sends parameters to the axis driver
        /// </summary>
        void InitAxisDriver();
        #endregion Public functions

        /// <summary>
        /// These converters turn mm-based settings into the driver's internal units, scaled by
        /// UnitConversionMMValue, UnitConversionFullStepValue and MicrostepsValue. If those are
        /// zero, the results are undefined.
        /// </summary>
        uint Convert_mmpsToInternHomeSearchSpdUnit(uint mmpsVal);
        uint Convert_mmpsToInternFullStepThresholdSpdUnit(uint mmpsVal);
        uint Convert_mmpsToInternIntersectSpdUnit(uint mmpsVal);
        ushort Convert_mmpsToInternMaxSpdUnit(uint mmpsVal);
        ushort Convert_mmps2ToInternAccDecUnit(uint mmps2Val);
        /// <summary>
        /// The mm to step converters return signed values, so negative distances keep their
        /// direction.
        /// </summary>
        int Convert_mmToFullStep(double mmVal);
        int Convert_mmToMicrostep(double mmVal);
        float Convert_MicrostepToMm(int MicroStepVal);
        /// <summary>
        /// This maps an encoder reading onto motor microsteps so the two can be compared, for
        /// example in CheckEncoderStaticError.
        /// </summary>
        int Convert_EncoderStepToMotorMicrostep(int encoderStepVal);
        (int posMicroStep, int posEncoderStep) GetPositionMicroStep();
        float GetPositionMm();
        /// <summary>
        /// This blocks until the current axis command ends or TimeOut elapses, in ms like
        /// CmdDefaultTimeOut.
        /// </summary>
        void WaitEndCmd(int TimeOut = -1);
        /// <summary>
        /// Commands taking a CallingMode return an IRoboticCmd, so an asynchronous caller can wait
        /// on the result later.
        /// </summary>
        IRoboticCmd HomeSearch(CallingMode Mode);
        IRoboticCmd GoHomePosition(CallingMode Mode);
        bool HomeSensorActive();
        /// <summary>
        /// When throwException is false, a failed move is reported only through the returned
        /// command.
        /// </summary>
        IRoboticCmd AbsoluteMove(int AbsPos, CallingMode Mode, bool throwException = false);
        IRoboticCmd AbsoluteMoveMm(float AbsPosMm, CallingMode Mode = CallingMode.Blocking, bool throwException = false);
        /// <summary>
        /// The direction is passed separately, so Pos is given as a magnitude.
        /// </summary>
        IRoboticCmd RelativeMove(int Pos, byte Direction, CallingMode Mode, bool throwException = false);
        IRoboticCmd RelativeMoveMm(float PosMm, byte Direction, CallingMode Mode, bool throwException = false);
        void SetDefaultAccDecSpeed();
        void SetAccDecSpeedMPS(MovementSet status);
        bool IsMotorDriverBusy();
        /// <summary>
        /// originMotPos is the motor position the move started from, and it is used to check
        /// whether the encoder followed.
        /// </summary>
        void CheckEncoderStaticError(int motorPosition, int positionEncoder, int originMotPos);
        void FreeWheel(CallingMode Mode);
        void SoftStopAndHold(CallingMode Mode);
    }
}
