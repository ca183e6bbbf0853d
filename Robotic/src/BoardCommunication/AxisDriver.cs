/*
 * Drives one stepper axis through a board driver: each operation is packed into a board-data
 * object tagged with the axis firmware reference and passed to BoardDriver.ExecuteBoardCommand.
 * Public motion calls (home search, absolute and relative moves, free wheel, soft stop) queue a
 * lambda on the robotic command manager and then either return the command or wait for it. Inside
 * those lambdas, moves poll the driver busy flag and then check the result against the encoder
 * when one is configured. LoadAxisParameters must run after the unit-conversion properties are
 * set, because InitAxisDriver sends the register values it caches. Most low-level calls run
 * InitAxisDriver lazily until it has completed once. The cached free-wheel and position-known
 * flags, refreshed by status reads and by home search, decide when encoder positions replace the
 * driver counter.
 */
using CommonDataEnumTypes;
using MotorDriverL6470_Registers = CommonData.EnumTypes.MotorDriverL6470_Registers;

using ManagedException = CommonException.ManagedException;
using ErrorCodes = CommonException.Data.ErrorCodes;
using ErrorCodesAxisIndex = CommonException.Data.ErrorCodesAxisIndex;

using Robotic.BoardCommunication.Data;
using Utility;
using Robotic.Com232;

namespace Robotic.BoardCommunication
{
    public class AxisDriver : IAxisDriver
    {
        /// <summary>
        /// Serialises status exchanges, so a GetStatus call cannot read the status between
        /// InitAxisDriver's reset and its follow-up status read.
        /// </summary>
        private readonly object _mutexGetStatus = new();

        private RoboticCommand.IRoboticCmdManager _cmdManager;
        private readonly Parameters.Interface.IParametersManager _parametersManager;

        /// <summary>
        /// Last command started by HomeSearch, GoHomePosition, FreeWheel or SoftStopAndHold.
        /// WaitEndCmd waits on whichever of these was started most recently.
        /// </summary>
        private RoboticCommand.IRoboticCmd _axisCommand;

        private IModuleBase _module;
        /// <summary>
        /// Wait limit in ms for a move to finish in WaitAndCheckEndMove. The home search loop
        /// allows five times this value.
        /// </summary>
        private int _cmdDefaultTimeOut;

        /// <summary>
        /// Sleep in ms between successive busy or home-search status polls.
        /// </summary>
        private int _pollingCommand;

        /// <summary>
        /// Extra wait in ms for the soft stop that WaitAndCheckEndMove issues after a move times
        /// out.
        /// </summary>
        private int _cmdSoftStopTimeOut;

        /// <summary>
        /// Largest allowed gap in mm between encoder and motor positions. It stays infinite until
        /// LoadAxisParameters reads it, so CheckEncoderStaticError cannot fail before then.
        /// </summary>
        private float _staticErrorTol;

        /// <summary>
        /// HiZ state taken from the last status read. Null means unknown, which is the value set at
        /// construction and at the start of every home search.
        /// </summary>
        private bool? _axisFreeWheel;

        /// <summary>
        /// Becomes true only after a successful home search. It is cleared when a home search
        /// starts and when a status read shows HiZ on an axis without an encoder; GoTo refuses to
        /// move while it is false.
        /// </summary>
        private bool _axisPositionOK;

        #region Axis parameters loaded from parameters file

        /// <summary>
        /// Raw values read by LoadAxisParameters, in parameter-file units. The groups below hold
        /// the converted values that are actually used.
        /// </summary>
        private uint p_speed;
        private float p_maxAmpl;
        private float p_relAmpl;
        private float p_initPos;
        private uint p_fs_spd;
        private uint p_kval_acc;
        private uint p_kval_dec;
        private uint p_kval_hold;
        private uint p_kval_run;
        private uint p_ocd_th;
        private uint p_stall_th;
        private uint p_st_slp;
        private uint p_fn_slp_acc;
        private uint p_fn_slp_dec;
        private uint p_config;
        private uint p_int_speed;
        private uint p_step_mode;

        /// <summary>
        /// Home-search values converted once by LoadAxisParameters: the speed in the firmware
        /// home-search speed unit, and the amplitudes and initial position in microsteps.
        /// </summary>
        private uint _speed;
        private int _maxAmpl;
        private int _relAmpl;
        private int _initPos;

        /// <summary>
        /// Register values that SendAxisDriverParameters writes to the driver during
        /// InitAxisDriver.
        /// </summary>
        private uint REGVAL_FS_SPD;
        private uint REGVAL_KVAL_ACC;
        private uint REGVAL_KVAL_DEC;
        private uint REGVAL_KVAL_HOLD;
        private uint REGVAL_KVAL_RUN;
        private uint REGVAL_OCD_TH;
        private uint REGVAL_STALL_TH;
        private uint REGVAL_ST_SLP;
        private uint REGVAL_FN_SLP_ACC;
        private uint REGVAL_FN_SLP_DEC;
        private uint REGVAL_CONFIG;
        private uint REGVAL_INT_SPEED;
        private uint REGVAL_STEP_MODE;

        /// <summary>
        /// Set at the end of InitAxisDriver and cleared by OnBoardDriverUcReset. While it is false,
        /// every low-level call that goes through InitAxisOnFirstCall reinitialises the driver
        /// first.
        /// </summary>
        private bool isDriverInitDone = false;

        #endregion

        #region Members

        /// <summary>
        /// Sent as sAxis in every board command to select this axis; it is set through
        /// SetAxisFirmRef.
        /// </summary>
        private ushort _axisFirmRef;  // !!! - Defined by firmware

        public IModuleBase Module { get => _module; set => _module = value; }
        public int CmdDefaultTimeOut { get => _cmdDefaultTimeOut; set => _cmdDefaultTimeOut = value; }

        /// <summary>
        /// Gearing between motor steps and encoder pulses. An encoder pulse count of zero means the
        /// axis has no encoder, which turns off the static-error check, encoder substitution and
        /// the pre-motion resync.
        /// </summary>
        private uint _motorFullStepsPerRevolution { set; get; }
        private uint _encoderPulsesPerRevolution { set; get; }
        public int InitialPosMicroSteps { get => _initPos; }

        #endregion

        // Function to be called to know if the parent module is simulated.
        public Func<bool> IsParentModuleSimulated { get; set; } = () => false;

        public CommonDataEnumTypes.RoboticAxisID AxisID { get; set; }

        // Constructor
        public AxisDriver(RoboticCommand.IRoboticCmdManager cmdManager, Parameters.Interface.IParametersManager parametersManager)
        {
            _cmdManager = cmdManager;
            _parametersManager = parametersManager;
            // Defaults: status polls every 100 ms and a 5 s soft-stop wait. The tolerance stays
            // infinite and the position unknown until parameters are loaded and a home search
            // succeeds.
            _pollingCommand = 100;
            _cmdDefaultTimeOut = 30000;  // Partial HomeSearch needs a lot of time !
            _cmdSoftStopTimeOut = 5000;
            _staticErrorTol = float.PositiveInfinity;
            _axisPositionOK = false;
            _axisFreeWheel = null;
            AbsMoveRetryOnStaticError = false;
        }

        /// <summary>
        /// Upper part of every error code this axis raises; BuildErrorCode ORs an
        /// ErrorCodesAxisIndex into it.
        /// </summary>
        public CommonException.Data.ErrorCodes ErrorCodeBase { get; set; }

        public ushort AxisFirmRef => _axisFirmRef;  //Axis Reference on Firmware

        public void SetAxisFirmRef(CommonDataEnumTypes.RoboticAxisFirmRef value)
        {
            _axisFirmRef = (ushort)value;
        }

        public string AxisName { get; set; }

        /// <summary>
        /// When true, AbsoluteMove retries the move once after a ManagedException.
        /// </summary>
        public bool AbsMoveRetryOnStaticError { get; set; }

        public bool? AxisFreeWheel => _axisFreeWheel;

        public bool AxisPositionOK => _axisPositionOK;

        IBoardDriver _boardDriver;
        public IBoardDriver BoardDriver
        {
            get => _boardDriver;
            set
            {
                // Assigning the same instance again returns early, so the reset handler is never
                // subscribed twice to one board.
                if (value == _boardDriver) return;

                // Detaches from the previous board, so that board's resets no longer clear this
                // axis's init flag.
                if (_boardDriver != null)
                    _boardDriver.NotifyBoardUcReset -= OnBoardDriverUcReset;

                _boardDriver = value;

                // A board microcontroller reset clears isDriverInitDone, so the next low-level
                // call reinitialises and reconfigures the driver.
                _boardDriver.NotifyBoardUcReset += OnBoardDriverUcReset;
            }
        }

        public uint UnitConversionMMValue { get; set; }  //the number of micrometters on one mm
        public uint UnitConversionFullStepValue { get; set; }  //the number of steps on one mm
        public ushort MicrostepsValue { get; set; }  // value read in the word : ((Syncro Byte of sStep_Mode & 0X70)>>4)+1

        #region Traces

        private void _traceInfoCallClassMethod(string MethodName, string additionalData)
        {
            System.Diagnostics.Trace.TraceInformation("{0}, {1}, {2}, {3}", nameof(AxisDriver), MethodName, AxisName, additionalData);
        }
        private void _traceErrorCallClassMethod(string MethodName, string additionalData)
        {
            System.Diagnostics.Trace.TraceError("{0}, {1}, {2}, {3}", nameof(AxisDriver), MethodName, AxisName, additionalData);
        }
        private void _traceWarningCallClassMethod(string MethodName, string additionalData)
        {
            System.Diagnostics.Trace.TraceWarning("{0}, {1}, {2}, {3}", nameof(AxisDriver), MethodName, AxisName, additionalData);
        }

        #endregion

        #region Error management

        private ErrorCodes BuildErrorCode(ErrorCodesAxisIndex indexCode)
        {
            // Combines the two values by bitwise OR and casts the sum back to ErrorCodes; the cast
            // succeeds even if the result names no declared member.
            return (ErrorCodes)((int)ErrorCodeBase | (int)indexCode);
        }

        private string BuildErrorMessage(ErrorCodesAxisIndex indexCode, string message = "")
        {
            string errorMessageBase;

            // StaticPositioning and RobotDriverError share one text, and other indexes fall back
            // to the enum name. The result reads "<base> - Axis <name>. <message>".
            switch (indexCode)
            {
                case ErrorCodesAxisIndex.HomeSearch:
                    errorMessageBase = "Error occured when searching for home position";
                    break;
                case ErrorCodesAxisIndex.UnknownPosition:
                    errorMessageBase = "Unknown axis current position";
                    break;
                case ErrorCodesAxisIndex.StaticPositioning:
                case ErrorCodesAxisIndex.RobotDriverError:
                    errorMessageBase = "Static error detected";
                    break;
                default:
                    errorMessageBase = $"{indexCode}";
                    break;
            }

            errorMessageBase = $"{errorMessageBase} - Axis {AxisName}. {message}";
            return errorMessageBase;
        }

        #endregion

        #region Low level primitives

        private void _startHomeSearch(uint Speed, int MaxAmpl, int ReleaseAmpl, int InitialPos)
        {
            // Do nothing if here missind params
            InitAxisOnFirstCall();

            // Starts the search on the board and returns without waiting; the outcome comes from
            // polling _homeSearchStatus.
            BData_T_WriteAxisHomeSearch boardData = new()
            {
                sAxis = this.AxisFirmRef,
                sSpeed = Speed,
                sMaxAmplitude = MaxAmpl,
                sReleaseAmplitude = ReleaseAmpl,
                sInitialPos = InitialPos
            };

            BoardDriver.ExecuteBoardCommand(boardData);
        }

        private int _homeSearchStatus()
        {
            // Do nothing if here missind params
            InitAxisOnFirstCall();

            /* Get Status */
            BData_t_ReadAxisHomeSearchStatus boardData = new()
            {
                sAxis = this.AxisFirmRef
            };
            BoardDriver.ExecuteBoardCommand(boardData);
            // _execHomeSearch reads this code as 2 still running, 0 success and any other value
            // failure.
            return boardData.rAxisHomeSearchStatus;
        }

        private void _execHomeSearch()
        {
            int status;
            int start = Environment.TickCount;
            TimeSpan duration;
            string err_msg = "";

            // Checked before anything is sent, so an unnamed axis fails without starting a search.
            if (AxisName == null)
            {
                err_msg = "Axis name is null!";
                _traceErrorCallClassMethod(nameof(_execHomeSearch), err_msg);
                throw new ManagedException(BuildErrorCode(ErrorCodesAxisIndex.HomeSearch), BuildErrorMessage(ErrorCodesAxisIndex.HomeSearch, err_msg));
            }

            _traceInfoCallClassMethod(nameof(_execHomeSearch), $"Speed= {p_speed} mm/s({_speed} step/s), Amplitude max= {p_maxAmpl} mm({_maxAmpl} µStep), Release: {p_relAmpl} mm({_relAmpl} µStep), Init position: {p_initPos} mm({_initPos} µStep)");

            // If the axis is free with a known position and an encoder, this resyncs the driver
            // counter before the flags are cleared below.
            MotorControlStartPreviousActions();

            // Reset flags no matter what later
            _axisPositionOK = false;
            // Cleared before the search starts, so any exception below leaves the position unknown
            // and GoTo refuses to move.
            _axisFreeWheel = null;

            // Acceleration, deceleration and maximum speed come from the InitMovement speed set
            // configured for this axis.
            SetAccDecSpeedMPS(CommonDataEnumTypes.MovementSet.InitMovement);

            _startHomeSearch(_speed, _maxAmpl, _relAmpl, _initPos);

            // Each pass sleeps first, so the first read comes at least _pollingCommand ms after
            // the start. The loop ends when the status leaves 2 or after 5 × _cmdDefaultTimeOut,
            // 150000 ms by default; the read made past the limit is the one judged.
            do
            {
                Thread.Sleep(_pollingCommand);
                status = _homeSearchStatus();
                duration = TimeSpan.FromMilliseconds(Environment.TickCount - start);
            } while (status == 2 && duration.TotalMilliseconds <= _cmdDefaultTimeOut * 5);

            _traceInfoCallClassMethod(nameof(_execHomeSearch) + " terminated", $"Status= {status}, Duration= {duration.TotalMilliseconds} ms");

            // Status 1 and a still-running 2 get specific texts; any other nonzero code throws
            // with an empty detail.
            if (status == 1) err_msg = "HomeSearch command error";
            else if (status == 2) err_msg = "HomeSearch command timeout";

            if (status != 0)
            {
                _traceErrorCallClassMethod(nameof(_execHomeSearch), err_msg);
                throw new ManagedException(BuildErrorCode(ErrorCodesAxisIndex.HomeSearch), BuildErrorMessage(ErrorCodesAxisIndex.HomeSearch, err_msg));
            }
            else
            {
                _axisPositionOK = true;
                // The status read refreshes _axisFreeWheel, and it can still throw on a driver
                // fault flag after a successful search.
                GetStatus(); // Read status to update events
            }
        }

        private bool _waitEndMotorDriverCommand(int timeOut)
        {
            // Returns true as soon as a poll sees the driver not busy, and false once more than
            // timeOut ms have passed. Each pass sleeps before polling, so even a timeOut of 0
            // gives one poll; 3000 ms at 100 ms gives roughly 30 polls. Fault exceptions from
            // GetStatus propagate out of the wait.
            bool res = false;
            TimeSpan duration = TimeSpan.Zero;

            int start = Environment.TickCount;

            while ((res is false) && (duration.TotalMilliseconds <= timeOut))
            {
                Thread.Sleep(_pollingCommand);
                res = !IsMotorDriverBusy();
                duration = TimeSpan.FromMilliseconds(Environment.TickCount - start);
            }

            return res;
        }

        // Execute command to motor driver and wait endof execution
        // Throw exception in case of timeout or AxisName is null
        private void _executeMotorDriverCommand(string commandName, IBoardData boardData, int timeOut)
        {
            _traceInfoCallClassMethod(commandName, string.Empty);

            // Do nothing if here missing params
            InitAxisOnFirstCall();

            string err_msg = "";

            // These exceptions carry only a message, with no axis error code, unlike those built
            // through BuildErrorCode.
            if (AxisName == null)
            {
                err_msg = "Axis name is null!";
                _traceErrorCallClassMethod(commandName, err_msg);
                throw new ManagedException(err_msg);
            }

            // The command is sent before the busy polling starts, so timeOut counts from after the
            // send.
            BoardDriver.ExecuteBoardCommand(boardData);

            if (!_waitEndMotorDriverCommand(timeOut))
            {
                err_msg = "Command execution time out";
                _traceErrorCallClassMethod(commandName, err_msg);
                throw new ManagedException(err_msg);
            }
        }

        private void _execFreeWheelCommand()
        {
            // Sends the hard HiZ command and waits up to 3000 ms for the driver to report not
            // busy.
            BData_I_WriteHardHiZ boardData = new()
            {
                sAxis = this.AxisFirmRef
            };
            _executeMotorDriverCommand(nameof(_execFreeWheelCommand), boardData, 3000);
        }

        private void _execSoftStopAndHoldCommand()
        {
            // Sends the soft stop and waits up to 5000 ms; this literal is separate from
            // _cmdSoftStopTimeOut.
            BData_s_WriteSoftStop boardData = new()
            {
                sAxis = this.AxisFirmRef
            };
            _executeMotorDriverCommand(nameof(_execSoftStopAndHoldCommand), boardData, 5000);
        }

        private void _softStopAndHold()
        {
            // The resync may itself send a soft stop and rewrite ABS_POS before the requested soft
            // stop goes out.
            MotorControlStartPreviousActions();
            _execSoftStopAndHoldCommand();
        }

        private void GoTo(int PositionStep)
        {
            // Do nothing if here missing params
            InitAxisOnFirstCall();

            // Sends an absolute target in microsteps without waiting; callers follow it with
            // WaitAndCheckEndMove.
            BData_g_WriteAxisGoto boardData = new();

            MotorControlStartPreviousActions();

            // Throws UnknownPosition until a home search has succeeded, and again once a HiZ
            // status on an encoder-less axis has dropped the position.
            if (!AxisPositionOK)
            {
                _traceErrorCallClassMethod(nameof(GoTo), "Unknown axis current position");
                throw new ManagedException(BuildErrorCode(ErrorCodesAxisIndex.UnknownPosition), BuildErrorMessage(ErrorCodesAxisIndex.UnknownPosition, ""));
            }

            boardData.sAxis = this.AxisFirmRef;
            boardData.sPositionStep = PositionStep;

            BoardDriver.ExecuteBoardCommand(boardData);
        }

        private void GoToMm(float PositionMm)
        {
            _traceInfoCallClassMethod(nameof(GoToMm), $"Absolute Position= {PositionMm} mm");
            // Converts mm to microsteps with Convert_mmToMicrostep's round-half-away-from-zero
            // before the absolute move.
            GoTo(Convert_mmToMicrostep(PositionMm));
        }

        private void Move(int PositionStep, byte Dir)
        {
            // Do nothing if here missing params
            InitAxisOnFirstCall();

            // Relative move of PositionStep microsteps in direction Dir. Unlike GoTo, it does not
            // check _axisPositionOK.
            BData_K_WriteMove boardData = new();

            MotorControlStartPreviousActions();

            boardData.sAxis = this.AxisFirmRef;
            boardData.sPositionStep = PositionStep;
            boardData.sDirection = Dir;

            BoardDriver.ExecuteBoardCommand(boardData);
        }

        private uint ReadRegister(MotorDriverL6470_Registers.RegisterRef register)
        {
            // Do nothing if here missing params
            InitAxisOnFirstCall();

            BData_w_ReadRegister boardData = new();

            boardData.sAxis = this.AxisFirmRef;
            boardData.sRegisterNum = register;
            // The byte count sent with the request comes from RegisterByteSize. The value is
            // returned raw and unsigned, with no sign extension.
            boardData.sRegisterSize = MotorDriverL6470_Registers.RegisterByteSize[register];

            BoardDriver.ExecuteBoardCommand(boardData);
            return boardData.rRegisterValue;
        }

        /// <summary>
        /// Must not go through InitAxisOnFirstCall: InitAxisDriver writes registers through this
        /// method before it sets isDriverInitDone, so doing so would recurse.
        /// </summary>
        private void WriteRegister(MotorDriverL6470_Registers.RegisterRef register, uint regValue)
        {
            BData_W_WriteRegister boardData = new();

            boardData.sAxis = this.AxisFirmRef;
            boardData.sRegisterNum = register;
            boardData.sRegisterSize = MotorDriverL6470_Registers.RegisterByteSize[register];
            boardData.sRegisterValue = regValue;

            BoardDriver.ExecuteBoardCommand(boardData);
        }

        private IBData_E_ReadStatus GetStatus()
        {
            // Do nothing if here missing params
            InitAxisOnFirstCall();

            BData_E_ReadStatus boardData = new();

            boardData.sAxis = this.AxisFirmRef;

            // Only the board exchange is locked; the flag checks below run outside the lock.
            lock (_mutexGetStatus)
                BoardDriver.ExecuteBoardCommand(boardData);

            _axisFreeWheel = boardData.rHiZ;

            // Without an encoder, nothing in this class can restore the position after HiZ, so the
            // known-position flag is dropped and the module is marked UnknownPosition.
            if ((_axisFreeWheel == true) && (_encoderPulsesPerRevolution == 0))
            {
                _axisPositionOK = false;
                Module.ChangeStatus(true, CommonDataEnumTypes.ModuleStatus.UnknownPosition);
            }

            // Fault flags are checked in this order and the first one that is set throws. All five
            // map to RobotDriverError, and only the trace names the flag; _axisFreeWheel has
            // already been updated when one throws.
            if (boardData.rUVLO)
            {
                _traceErrorCallClassMethod(nameof(GetStatus), "Driver raised UVLO event!");
                throw new ManagedException(BuildErrorCode(ErrorCodesAxisIndex.RobotDriverError), BuildErrorMessage(ErrorCodesAxisIndex.RobotDriverError, ""));
            }

            if (boardData.rTH_SD)
            {
                _traceErrorCallClassMethod(nameof(GetStatus), "Driver raised TH_SD event!");
                throw new ManagedException(BuildErrorCode(ErrorCodesAxisIndex.RobotDriverError), BuildErrorMessage(ErrorCodesAxisIndex.RobotDriverError, ""));
            }

            if (boardData.rOCD)
            {
                _traceErrorCallClassMethod(nameof(GetStatus), "Driver raised OCD event!");
                throw new ManagedException(BuildErrorCode(ErrorCodesAxisIndex.RobotDriverError), BuildErrorMessage(ErrorCodesAxisIndex.RobotDriverError, ""));
            }

            if (boardData.rSTEP_LOSS_A)
            {
                _traceErrorCallClassMethod(nameof(GetStatus), "Driver raised STEP_LOSS_A event!");
                throw new ManagedException(BuildErrorCode(ErrorCodesAxisIndex.RobotDriverError), BuildErrorMessage(ErrorCodesAxisIndex.RobotDriverError, ""));
            }

            if (boardData.rSTEP_LOSS_B)
            {
                _traceErrorCallClassMethod(nameof(GetStatus), "Driver raised STEP_LOSS_B event!");
                throw new ManagedException(BuildErrorCode(ErrorCodesAxisIndex.RobotDriverError), BuildErrorMessage(ErrorCodesAxisIndex.RobotDriverError, ""));
            }

            return boardData;
        }

        public bool IsMotorDriverBusy()
        {
            // Every call does a full status read, so it refreshes the free-wheel flag and can
            // throw on a driver fault.
            IBData_E_ReadStatus boardData = GetStatus();

            return boardData.rBUSY;
        }

        #endregion

        #region Hight level primitives

        public void CheckEncoderStaticError(int motorPosition, int encoderPosition, int originMotPos)
        {
            // Without an encoder the check and the ABS_POS rewrite below are skipped entirely.
            if (_encoderPulsesPerRevolution == 0) return;

            // Convert fill encoder step into millimeter
            float encoderPositionMm = encoderPosition * ((float)UnitConversionMMValue / (float)UnitConversionFullStepValue * ((float)_motorFullStepsPerRevolution / (float)_encoderPulsesPerRevolution));

            // Convert fill motor microstep into millimeter
            float motorPositionMm = Convert_MicrostepToMm(motorPosition);

            // Example with UnitConversionMMValue 1000, UnitConversionFullStepValue 100, 200 full
            // steps and 4000 pulses per revolution, and MicrostepsValue 16. Then 800 pulses give
            // 800 × 10 × 0.05 = 400 mm, 656 µsteps give 656 × 1000 / 1600 = 410 mm, and the error
            // is 10 mm.
            float error = Math.Abs(encoderPositionMm - motorPositionMm);

            // The comparison is strict, so an error equal to the tolerance passes; with the
            // default infinite tolerance nothing fails.
            bool isError = error > _staticErrorTol;

            string additionalMsg = $"EncoderPositionMm: {encoderPositionMm:0.000}, MotorPositionMm {motorPositionMm:0.000}, Tol: {_staticErrorTol:0.000}, Static error: {error:0.000} mm";

            if (isError)
            {
                // The blocking free wheel releases the motor before the StaticPositioning
                // exception reaches the caller.
                FreeWheel(CommonDataEnumTypes.CallingMode.Blocking);
                throw new ManagedException(BuildErrorCode(ErrorCodesAxisIndex.StaticPositioning), BuildErrorMessage(ErrorCodesAxisIndex.StaticPositioning, additionalMsg));
            }

            _traceInfoCallClassMethod(nameof(CheckEncoderStaticError), additionalMsg);

            // After every move that passes the check, the driver counter follows the encoder. For
            // absolute moves originMotPos is 0, so ABS_POS becomes the encoder-derived microsteps.
            AdjustMotorPositionMmWithEncoder(encoderPositionMm, originMotPos);
        }

        private void CheckTargetReached(int targetPos, int currentPos)
        {
            string err_msg;

            // The text is built up front because both the error path and the final information
            // trace use it.
            err_msg = $"Target position: {targetPos} µStep ({Convert_MicrostepToMm(targetPos):0.000} mm), " +
                            $"Current motor position {currentPos} µStep ({Convert_MicrostepToMm(currentPos):0.000} mm)";

            // Without an encoder, a mismatch frees the motor and throws. With an encoder, it is
            // only a warning, because CheckEncoderStaticError has already judged the move.
            if (targetPos != currentPos)
            {
                // No encoder ?
                if (_encoderPulsesPerRevolution == 0)
                {
                    FreeWheel(CommonDataEnumTypes.CallingMode.Blocking);
                    _traceErrorCallClassMethod(nameof(CheckTargetReached), err_msg);
                    throw new ManagedException("Time Out motor move (CheckTargetReached) - " + err_msg);
                }
                else
                {
                    _traceWarningCallClassMethod(nameof(CheckTargetReached), err_msg);
                }
            }

            // Without an encoder the figures are also traced when the target was reached; with
            // one, CheckEncoderStaticError already traced them.
            if (_encoderPulsesPerRevolution == 0)
            {
                _traceInfoCallClassMethod(nameof(CheckTargetReached), $"{err_msg}");
            }
        }

        private void WaitAndCheckEndMove(int targetMotPos, int startMotPos, int startEncoderPos)
        {
            bool ret;
            int currentMotPos, currentEncoderPos;

            // targetMotPos is the commanded displacement measured from startMotPos and
            // startEncoderPos; absolute moves pass 0 for both.
            ret = _waitEndMotorDriverCommand(_cmdDefaultTimeOut);

            // cmd time out
            if (!ret)
            {
                // After a timeout the move is soft-stopped. If the stop completes within
                // _cmdSoftStopTimeOut, the move is judged by the position checks below instead of
                // being reported as a timeout.
                _softStopAndHold();

                ret = _waitEndMotorDriverCommand(_cmdSoftStopTimeOut);
            }

            // The encoder check compares the encoder displacement with the target, not with the
            // motor count. The target check then compares the motor displacement with the target.
            if (ret)
            {
                (currentMotPos, currentEncoderPos) = GetPositionMicroStep();

                _traceInfoCallClassMethod(nameof(WaitAndCheckEndMove), $"TargetMotPos: {targetMotPos} µStep, startMotPos: {startMotPos} µStep, startEncoderPos: {startEncoderPos} Step, " +
                                                $"currentMotPos: {currentMotPos} µStep, currentEncoderPos: {currentEncoderPos} Step");

                // If there is an encoder, we prefer an error due to the static error and not an error due to an unknow target position 
                CheckEncoderStaticError(targetMotPos, currentEncoderPos - startEncoderPos, startMotPos);

                // currentMotPos was read before CheckEncoderStaticError rewrote ABS_POS, so this
                // compares the driver's own count from before the correction.
                CheckTargetReached(targetMotPos, currentMotPos - startMotPos);
            }
            else
            {
                string err_msg = "Move Timeout / Impossible to stop motor";
                _traceErrorCallClassMethod(nameof(WaitAndCheckEndMove), err_msg);
                throw new ManagedException(BuildErrorCode(ErrorCodesAxisIndex.RobotDriverError), BuildErrorMessage(ErrorCodesAxisIndex.RobotDriverError, err_msg));
            }
        }

        private void MotorControlStartPreviousActions()
        {
            // If axis free and position OK, make a soft stop and upgrade motor position with encoder one
            if (_axisFreeWheel == true && _axisPositionOK && (_encoderPulsesPerRevolution != 0))
            {
                // The soft stop is awaited for up to 5000 ms and followed by a 100 ms pause before
                // positions are read and the counter is rewritten.
                _execSoftStopAndHoldCommand();
                Task.Delay(100).Wait(); // Just for safety
                UpgradeMotorPositionWithEncoderPosition();
            }
        }

        private void DefineAbsoluteMotorPosition(int NewAbsPos)
        {
            // Negative positions pass through the uint cast as their two's-complement bit pattern;
            // for example, -1 becomes 0xFFFFFFFF.
            WriteRegister(MotorDriverL6470_Registers.RegisterRef.ABS_POS, (uint)NewAbsPos);
        }

        private void DefineAbsoluteMotorPositionMm(float NewAbsPosMm)
        {
            _traceInfoCallClassMethod(nameof(DefineAbsoluteMotorPositionMm), $"NewAbsPos={NewAbsPosMm:0.000} mm");
            DefineAbsoluteMotorPosition(Convert_mmToMicrostep(NewAbsPosMm));
        }

        private void AdjustMotorPositionMmWithEncoder(float newMotorPosMm, int originMotPos)
        {
            _traceInfoCallClassMethod(nameof(AdjustMotorPositionMmWithEncoder), $"NewMotorPos={newMotorPosMm:0.000} mm, {nameof(originMotPos)}={originMotPos} µSteps");

            // Take in consideration the offset sent by the motor (when the Absolute position was set to zero)
            DefineAbsoluteMotorPosition(originMotPos + Convert_mmToMicrostep(newMotorPosMm));
        }

        private void UpgradeMotorPositionWithEncoderPosition()
        {
            (var motorPos, var encoderPos) = readAxisPosition();
            // Example: 800 pulses with 200 full steps, 16 microsteps and 4000 pulses per
            // revolution give (2560000 + 2000) / 4000 = 640 µsteps.
            int encoderPosMotorMicrostep = Convert_EncoderStepToMotorMicrostep(encoderPos);

            _traceInfoCallClassMethod(nameof(UpgradeMotorPositionWithEncoderPosition),
                $"Motor pos={motorPos} µSteps, Encoder pos={encoderPos} steps, Encoder pos in motor unit={encoderPosMotorMicrostep} µSteps");

            // ABS_POS is rewritten only when the two positions differ; a driver count of 652
            // against 640 becomes 640.
            if (motorPos != encoderPosMotorMicrostep)
            {
                DefineAbsoluteMotorPosition(encoderPosMotorMicrostep);
            }
        }

        private int _convertDriverIntPositionToInt32(int driverIntPos)
        {
            uint posToInt32;
            posToInt32 = (uint)driverIntPos;

            //Sign bit in position register is FirmwareDriverPosRegisterSignBitMask so we use it to make a 32 bits signed value
            if ((driverIntPos & FirmwareDriverPosRegisterSignBitMask) != 0)
                posToInt32 |= FirmwareDriverPosRegisterSignReplicMaskToInt32;

            return (int)posToInt32;
        }

        #endregion

        #region Set parameters section

        // Read the record of the parameter SPEED by speedName
        public void LoadAxisParameters()
        {
            // UnitConversionMMValue, UnitConversionFullStepValue and MicrostepsValue must already
            // be set, because the home-search values are converted here once and cached.
            try
            {
                // The speed set name uses the same key that SetAccDecSpeedMPS builds for
                // MovementSet.InitMovement, so home search speed and acceleration come from one
                // set.
                String speedName = _parametersManager.GetParameter($"Robotic.Motion.InitMovement.{AxisID}").GetValue().GetString();

                p_speed = _parametersManager.GetParameter($"Robotic.Motion.{speedName}.Speed").GetValue().GetUInt16();
                p_maxAmpl = _parametersManager.GetParameter($"{AxisName}.HomeSearchMaxAmplitude").GetValue().GetSingle();
                p_relAmpl = _parametersManager.GetParameter($"{AxisName}.HomeSearchReleaseAmplitude").GetValue().GetSingle();
                p_initPos = _parametersManager.GetParameter($"{AxisName}.HomeSearchInitialPosition").GetValue().GetSingle();
                _motorFullStepsPerRevolution = _parametersManager.GetParameter($"{AxisName}.MotorFullStepsPerRevolution").GetValue().GetUInt32();
                _encoderPulsesPerRevolution = _parametersManager.GetParameter($"{AxisName}.EncoderPulsesPerRevolution").GetValue().GetUInt32();
                _staticErrorTol = _parametersManager.GetParameter($"{AxisName}.StaticErrorTolerance").GetValue().GetSingle();

                // variables calculation with this parameters
                _speed = Convert_mmpsToInternHomeSearchSpdUnit(p_speed);
                // These become microsteps now, so later changes to the conversion properties take
                // effect only when parameters are loaded again.
                _maxAmpl = Convert_mmToMicrostep(p_maxAmpl);
                _relAmpl = Convert_mmToMicrostep(p_relAmpl);
                _initPos = Convert_mmToMicrostep(p_initPos);

                // read the other parameters
                p_fs_spd = _parametersManager.GetParameter($"{AxisName}.Driver.{MotorDriverL6470_Registers.InitRegistersNames[MotorDriverL6470_Registers.RegisterRef.FS_SPD]}").GetValue().GetUInt16();
                // Keys have the form "<AxisName>.Driver.<register name>", with names taken from
                // InitRegistersNames; each value is read as a 16-bit number.
                p_kval_acc = _parametersManager.GetParameter($"{AxisName}.Driver.{MotorDriverL6470_Registers.InitRegistersNames[MotorDriverL6470_Registers.RegisterRef.KVAL_ACC]}").GetValue().GetUInt16();
                p_kval_dec = _parametersManager.GetParameter($"{AxisName}.Driver.{MotorDriverL6470_Registers.InitRegistersNames[MotorDriverL6470_Registers.RegisterRef.KVAL_DEC]}").GetValue().GetUInt16();
                p_kval_hold = _parametersManager.GetParameter($"{AxisName}.Driver.{MotorDriverL6470_Registers.InitRegistersNames[MotorDriverL6470_Registers.RegisterRef.KVAL_HOLD]}").GetValue().GetUInt16();
                p_kval_run = _parametersManager.GetParameter($"{AxisName}.Driver.{MotorDriverL6470_Registers.InitRegistersNames[MotorDriverL6470_Registers.RegisterRef.KVAL_RUN]}").GetValue().GetUInt16();
                p_ocd_th = _parametersManager.GetParameter($"{AxisName}.Driver.{MotorDriverL6470_Registers.InitRegistersNames[MotorDriverL6470_Registers.RegisterRef.OCD_TH]}").GetValue().GetUInt16();
                p_stall_th = _parametersManager.GetParameter($"{AxisName}.Driver.{MotorDriverL6470_Registers.InitRegistersNames[MotorDriverL6470_Registers.RegisterRef.STALL_TH]}").GetValue().GetUInt16();
                p_st_slp = _parametersManager.GetParameter($"{AxisName}.Driver.{MotorDriverL6470_Registers.InitRegistersNames[MotorDriverL6470_Registers.RegisterRef.ST_SLP]}").GetValue().GetUInt16();
                p_fn_slp_acc = _parametersManager.GetParameter($"{AxisName}.Driver.{MotorDriverL6470_Registers.InitRegistersNames[MotorDriverL6470_Registers.RegisterRef.FN_SLP_ACC]}").GetValue().GetUInt16();
                p_fn_slp_dec = _parametersManager.GetParameter($"{AxisName}.Driver.{MotorDriverL6470_Registers.InitRegistersNames[MotorDriverL6470_Registers.RegisterRef.FN_SLP_DEC]}").GetValue().GetUInt16();
                p_config = _parametersManager.GetParameter($"{AxisName}.Driver.{MotorDriverL6470_Registers.InitRegistersNames[MotorDriverL6470_Registers.RegisterRef.CONFIG]}").GetValue().GetUInt16();
                p_int_speed = _parametersManager.GetParameter($"{AxisName}.Driver.{MotorDriverL6470_Registers.InitRegistersNames[MotorDriverL6470_Registers.RegisterRef.INT_SPEED]}").GetValue().GetUInt16();
                p_step_mode = _parametersManager.GetParameter($"{AxisName}.Driver.{MotorDriverL6470_Registers.InitRegistersNames[MotorDriverL6470_Registers.RegisterRef.STEP_MODE]}").GetValue().GetUInt16();

                // convert values
                REGVAL_FS_SPD = p_fs_spd;
                // KVAL values above 255 are clamped to 255; smaller values pass unchanged.
                REGVAL_KVAL_ACC = Math.Min(p_kval_acc, 255);
                REGVAL_KVAL_DEC = Math.Min(p_kval_dec, 255);
                REGVAL_KVAL_HOLD = Math.Min(p_kval_hold, 255);
                REGVAL_KVAL_RUN = Math.Min(p_kval_run, 255);
                // OCD_TH and STALL_TH are quantised with
                // Conversions.ContinuousValueToDiscreteValue using the step sizes given here. The
                // other registers are sent exactly as read.
                REGVAL_OCD_TH = Conversions.ContinuousValueToDiscreteValue(p_ocd_th, (float)31500 / 84);
                REGVAL_STALL_TH = Conversions.ContinuousValueToDiscreteValue(p_stall_th, (float)31250 / 1000);
                REGVAL_ST_SLP = p_st_slp;
                REGVAL_FN_SLP_ACC = p_fn_slp_acc;
                REGVAL_FN_SLP_DEC = p_fn_slp_dec;
                REGVAL_CONFIG = p_config;
                REGVAL_INT_SPEED = p_int_speed;
                REGVAL_STEP_MODE = p_step_mode;
            }
            catch (Exception ex)
            {
                // Any failure becomes ErrorLoadingParameter, and the original message reaches only
                // the trace.
                System.Diagnostics.Trace.TraceError("Error during reading led axis parameters: " + ex.Message);
                throw new ManagedException(ErrorCodes.ErrorLoadingParameter, "Impossible to load a parameter");
            }
        }
        #endregion

        #region Conversion
        /// <summary>
        /// Runs lazily through InitAxisOnFirstCall and unconditionally from every HomeSearch. The
        /// sequence is hard HiZ, reset, status read, board defaults, and then the cached register
        /// values.
        /// </summary>
        public void InitAxisDriver()
        {
            _traceInfoCallClassMethod(nameof(InitAxisDriver), $"Called because of first connection: {!isDriverInitDone}");

            BData_I_WriteHardHiZ boardData = new()
            {
                sAxis = this.AxisFirmRef
            };
            // The cached _axisFreeWheel is not updated by this HiZ command; it changes only at the
            // next GetStatus.
            BoardDriver.ExecuteBoardCommand(boardData);
            Task.Delay(1).Wait(); // Just for safety

            // Reset and the following status read share the lock, so no GetStatus reads the status
            // in between. The read's result is not used, and its flags raise no exception here.
            lock (_mutexGetStatus)
            {
                // Reset driver
                ResetAxisDriver();

                // wait before reading status
                Task.Delay(1).Wait(); // need a short delay otherwise unexpected events are raised
                
                BData_E_ReadStatus data = new ()
                {
                    sAxis = this.AxisFirmRef
                };
                BoardDriver.ExecuteBoardCommand(data);
            }

            // Set default params
            SetDefaultParamsAxisDriver();

            // Send its params 
            SendAxisDriverParameters();

            // Set only after every register write has succeeded, so if any step throws, the next
            // low-level call runs the whole sequence again.
            isDriverInitDone = true;
        }


        // Covert value in full step
        public int Convert_mmToFullStep(double mmVal)
        {
            // Rounds half away from zero. With UnitConversionFullStepValue 100 and
            // UnitConversionMMValue 1000, 27 mm gives 2.7 + 0.5 = 3.2, so 3, and -12.5 gives
            // -1.75, so -1.
            long value = (long)(mmVal * UnitConversionFullStepValue / UnitConversionMMValue + ((mmVal < 0) ? -0.5 : 0.5));
            // The long result is range-checked, and values outside int throw instead of wrapping.
            if (value > Int32.MaxValue || value < Int32.MinValue)
            {
                throw new ManagedException($"Conversion Result out of range : Unable to convert Value '{mmVal}'");
            }
            return (int)value;
        }

        // Covert value in microstep
        public int Convert_mmToMicrostep(double mmVal)
        {
            // Same rounding including MicrostepsValue. With 100, 1000 and 16, 2.5 mm gives 4 +
            // 0.5, so 4, and -3.1 gives -4.96 - 0.5, so -5.
            long value = (long)(mmVal * UnitConversionFullStepValue * MicrostepsValue / UnitConversionMMValue + ((mmVal < 0) ? -0.5 : 0.5));
            if (value > Int32.MaxValue || value < Int32.MinValue)
            {
                throw new ManagedException($"Conversion Result out of range : Unable to convert Value '{mmVal}'");
            }
            return (int)value;
        }

        public float Convert_MicrostepToMm(int MicroStepVal)
        {
            // Inverse of Convert_mmToMicrostep without rounding; with the same settings 656 µsteps
            // give 410 mm.
            return (float)MicroStepVal * (float)UnitConversionMMValue / ((float)UnitConversionFullStepValue * MicrostepsValue);
        }

        // (encoderStepVal * _motorFullStepsPerRevolution * MicrostepsValue / _encoderPulsesPerRevolution);
        public int Convert_EncoderStepToMotorMicrostep(int encoderStepVal)
        {
            // Integer division after adding half the divisor, with sign, rounds half away from
            // zero. _encoderPulsesPerRevolution must be nonzero; both callers in this class check
            // that first.
            return (int)(((long)encoderStepVal * _motorFullStepsPerRevolution * MicrostepsValue +
                (encoderStepVal < 0 ? -(long)_encoderPulsesPerRevolution / 2 : (long)_encoderPulsesPerRevolution / 2))
                / _encoderPulsesPerRevolution);
        }

        public uint Convert_mmpsToInternHomeSearchSpdUnit(uint mmpsVal)
        {
            long res = Convert_mmToFullStep(mmpsVal);

            // Scales full steps per second by 0x10000000 / 4000000 and truncates; 10 full steps
            // give 671.09, so 671.
            res = (long)(res * (double)RevFirmwareDriverHomeSearchSpeedRegisterK / (double)RevFirmwareDriverInternalTick);

            if (res < 0 || res > uint.MaxValue)
            {
                throw new ManagedException($"Conversion Result out of range : Unable to convert Value '{mmpsVal}'");
            }
            return (uint)res;
        }

        public uint Convert_mmpsToInternFullStepThresholdSpdUnit(uint mmpsVal)
        {
            long res = Convert_mmToFullStep(mmpsVal);

            // Subtracts 0.5 before truncating, so 10 full steps give 671.09 - 0.5 = 670.59, so
            // 670.
            res = (long)((res * (double)RevFirmwareDriverHomeSearchSpeedRegisterK / (double)RevFirmwareDriverInternalTick) - 0.5);

            if (res < 0 || res > uint.MaxValue)
            {
                throw new ManagedException($"Conversion Result out of range : Unable to convert Value '{mmpsVal}'");
            }
            return (uint)res;
        }

        public uint Convert_mmpsToInternIntersectSpdUnit(uint mmpsVal)
        {
            long res = Convert_mmToFullStep(mmpsVal);

            // Scales by 0x04000000 / 4000000 and truncates; 100 full steps give 1677.72, so 1677.
            res = (long)(res * (double)RevFirmwareDriverIntersectSpeedRegisterK / (double)RevFirmwareDriverInternalTick);

            if (res < 0 || res > uint.MaxValue)
            {
                throw new ManagedException($"Conversion Result out of range : Unable to convert Value '{mmpsVal}'");
            }
            return (uint)res;
        }

        public ushort Convert_mmpsToInternMaxSpdUnit(uint mmpsVal)
        {
            // Integer arithmetic with factor 0x40000; 2000 full steps give 524288000 / 4000000 =
            // 131. Results above 65535 throw.
            ulong res = (ulong)((long)Convert_mmToFullStep(mmpsVal) * RevFirmwareDriverMaxSpeedRegisterK) / RevFirmwareDriverInternalTick;

            if (res < 0 || res > ushort.MaxValue)
            {
                throw new ManagedException($"Conversion Result out of range : Unable to convert Value '{mmpsVal}'");
            }
            return (ushort)res;
        }

        public ushort Convert_mmps2ToInternAccDecUnit(uint mmps2Val)
        {
            // The divisor is the tick squared, 1.6e13; an input converting to 1000 full steps
            // gives 1099511627776000 / 1.6e13 = 68.
            ulong res = (ulong)((long)Convert_mmToFullStep(mmps2Val) * (long)RevFirmwareDriverAccDecRegisterK) / (RevFirmwareDriverInternalTick * RevFirmwareDriverInternalTick);

            if (res < 0 || res > ushort.MaxValue)
            {
                throw new ManagedException($"Conversion Result out of range : Unable to convert Value '{mmps2Val}'");
            }
            return (ushort)res;
        }

        #endregion

        // return current motor position in µSteps
        public (int posMicroStep, int posEncoderStep) GetPositionMicroStep()
        {
            (var motorPos, var encoderPos) = readAxisPosition();

            // if available, take encoder position instead of driver one (only fully trusted when motor is stopped)
            if (_axisFreeWheel == true && _axisPositionOK && (_encoderPulsesPerRevolution != 0))
            {
                // The encoder-derived value replaces the driver count only while the last status
                // showed HiZ, the position is known and an encoder is present.
                motorPos = Convert_EncoderStepToMotorMicrostep(encoderPos);
            }

            return (motorPos, encoderPos);
        }

        // return current motor position in mm
        public float GetPositionMm()
        {
            // The mm value is derived from the same possibly encoder-substituted microsteps.
            return Convert_MicrostepToMm(GetPositionMicroStep().posMicroStep);
        }

        public void WaitEndCmd(int TimeOut)
        {
            // Waits on the last command stored in _axisCommand and always passes true as the third
            // argument, where AbsoluteMove and RelativeMove pass their throwException flag.
            _cmdManager.WaitEndCmd(_axisCommand, TimeOut, true);
        }

        public RoboticCommand.IRoboticCmd HomeSearch(CommonDataEnumTypes.CallingMode Mode)
        {
            // Runs on the calling thread before the command is queued, so the driver reset and
            // parameter send happen synchronously even in non-blocking mode.
            InitAxisDriver();
            _axisCommand = _cmdManager.RunCmd(() => _execHomeSearch());

            //Wait end cmd if required
            if (Mode == CommonDataEnumTypes.CallingMode.Blocking)
                WaitEndCmd(-1);

            return _axisCommand;
        }

        public RoboticCommand.IRoboticCmd GoHomePosition(CommonDataEnumTypes.CallingMode Mode)
        {
            _traceInfoCallClassMethod(nameof(GoHomePosition), $"CallingMode={Mode}");
            // The target is the home-search initial position cached in microsteps by
            // LoadAxisParameters.
            _axisCommand = AbsoluteMove(_initPos, Mode);
            return _axisCommand;
        }

        public bool HomeSensorActive()
        {
            // Does a full status read, so it refreshes the free-wheel flag and throws on a driver
            // fault flag.
            return GetStatus().rSW_F;
        }

        public RoboticCommand.IRoboticCmd AbsoluteMove(int AbsPos, CommonDataEnumTypes.CallingMode Mode, bool throwException = false)
        {
            RoboticCommand.IRoboticCmd _absCmd = _cmdManager.RunCmd(() =>
            {
                var get_out = false;
                var try_count = 0;

                do
                {
                    try
                    {
                        // Counts attempts. With retry enabled, a ManagedException on attempt 1 is
                        // traced and the move is tried again; a failure on attempt 2 is rethrown,
                        // so there are at most two attempts.
                        try_count++;

                        GoTo(AbsPos);

                        // Start positions of 0 make the checks compare absolute values: the raw
                        // motor count and the raw encoder count against AbsPos.
                        WaitAndCheckEndMove(AbsPos, 0, 0);

                        get_out = true;
                    }
                    catch (Exception ex)
                    {
                        // Exceptions other than ManagedException, or any exception when retry is
                        // disabled, are rethrown on the first attempt.
                        if (ex is ManagedException && try_count < 2 && AbsMoveRetryOnStaticError)
                        {
                            _traceWarningCallClassMethod(nameof(AbsoluteMove), $"'{ex.Message}' error on try #{try_count} - New try to reach target position...");
                        }
                        else
                        {
                            throw ex;
                        }
                    }
                } while (!get_out);
            });

            // Blocking mode waits without a time limit and returns whatever the manager's
            // WaitEndCmd returns.
            if (Mode == CommonDataEnumTypes.CallingMode.Nonblocking)
                return _absCmd;
            else
                return _cmdManager.WaitEndCmd(_absCmd, -1, throwException);
        }

        public RoboticCommand.IRoboticCmd AbsoluteMoveMm(float AbsPosMm, CommonDataEnumTypes.CallingMode Mode, bool throwException = false)
        {
            _traceInfoCallClassMethod(nameof(AbsoluteMoveMm), $"AbsPos={AbsPosMm} mm, {nameof(Mode)}={Mode}, {nameof(throwException)}={throwException}");
            // Converts mm to microsteps with Convert_mmToMicrostep's rounding before the absolute
            // move.
            return AbsoluteMove(Convert_mmToMicrostep(AbsPosMm), Mode, throwException);
        }

        public RoboticCommand.IRoboticCmd RelativeMove(int Pos, byte Direction, CommonDataEnumTypes.CallingMode Mode, bool throwException = false)
        {
            RoboticCommand.IRoboticCmd _relativeCmd = _cmdManager.RunCmd(() =>
             {
                 (var startMotPos, var startEncoderPos) = GetPositionMicroStep();

                 // The start positions were captured before the move, so both checks work on
                 // displacements.
                 Move(Pos, Direction);

                 // Direction 1 counts as positive and any other value as negative; Pos 640 with
                 // Direction 0 gives a target of -640.
                 int targetMotPos = Direction == 1 ? Pos : -Pos;
                 WaitAndCheckEndMove(targetMotPos, startMotPos, startEncoderPos);
             });

            if (Mode == CommonDataEnumTypes.CallingMode.Nonblocking)
                return _relativeCmd;
            else
                return _cmdManager.WaitEndCmd(_relativeCmd, -1, throwException);
        }

        public RoboticCommand.IRoboticCmd RelativeMoveMm(float PosMm, byte Direction, CommonDataEnumTypes.CallingMode Mode, bool throwException = false)
        {
            _traceInfoCallClassMethod(nameof(RelativeMoveMm), $"Amplitude={PosMm} mm, {nameof(Direction)} {Direction}, {nameof(Mode)}={Mode}, {nameof(throwException)}={throwException}");
            // The amplitude is converted with Convert_mmToMicrostep, and direction travels
            // separately as the Direction byte.
            return RelativeMove(Convert_mmToMicrostep(PosMm), Direction, Mode, throwException);
        }

        public void FreeWheel(CommonDataEnumTypes.CallingMode Mode)
        {
            // Replaces _axisCommand, so a later WaitEndCmd waits on this free wheel.
            _axisCommand = _cmdManager.RunCmd(() => _execFreeWheelCommand());

            //Wait end cmd if required
            if (Mode == CommonDataEnumTypes.CallingMode.Blocking)
                WaitEndCmd(-1);
        }

        public void SoftStopAndHold(CommonDataEnumTypes.CallingMode Mode)
        {
            // Replaces _axisCommand; the queued lambda may resync ABS_POS with the encoder before
            // stopping.
            _axisCommand = _cmdManager.RunCmd(() => _softStopAndHold());

            //Wait end cmd if required
            if (Mode == CommonDataEnumTypes.CallingMode.Blocking)
                WaitEndCmd(-1);
        }

        //Speed set 1: 138, 138, 65
        public void SetDefaultAccDecSpeed()
        {
            // Raw register values written without unit conversion.
            WriteRegister(MotorDriverL6470_Registers.RegisterRef.ACC, (uint)138);
            WriteRegister(MotorDriverL6470_Registers.RegisterRef.DEC, (uint)138);
            WriteRegister(MotorDriverL6470_Registers.RegisterRef.MAX_SPEED, (uint)65);
        }

        public void SetAccDecSpeedMPS(CommonDataEnumTypes.MovementSet moveSet)
        {
            // Looks up the speed set name for this movement set and axis, then reads that set's
            // three values as 16-bit numbers.
            var speedName = _parametersManager.GetParameter($"Robotic.Motion.{moveSet}.{AxisID}").GetValue().GetString();
            var acceleration = _parametersManager.GetParameter($"Robotic.Motion.{speedName}.Acceleration").GetValue().GetUInt16();
            var deceleration = _parametersManager.GetParameter($"Robotic.Motion.{speedName}.Deceleration").GetValue().GetUInt16();
            var maxSpeed = _parametersManager.GetParameter($"Robotic.Motion.{speedName}.Speed").GetValue().GetUInt16();
            SetAccDecSpeed(acceleration, deceleration, maxSpeed);
        }

        private void SetAccDecSpeed(ushort acceleration, ushort deceleration, ushort maxSpeed)
        {
            // The conversion methods throw if a result leaves ushort range, so a register write
            // can stop partway through.
            WriteRegister(MotorDriverL6470_Registers.RegisterRef.ACC, Convert_mmps2ToInternAccDecUnit(acceleration));
            WriteRegister(MotorDriverL6470_Registers.RegisterRef.DEC, Convert_mmps2ToInternAccDecUnit(deceleration));
            WriteRegister(MotorDriverL6470_Registers.RegisterRef.MAX_SPEED, Convert_mmpsToInternMaxSpdUnit(maxSpeed));
        }

        private void ResetAxisDriver()
        {
            BData_R_WriteAxisDriverReset boardData = new()
            {
                sAxis = this.AxisFirmRef
            };
            // Sent while InitAxisDriver holds the status lock.
            BoardDriver.ExecuteBoardCommand(boardData);
        }

        private void SetDefaultParamsAxisDriver()
        {
            BData_D_WriteAxisDriverDefaultParameters boardData = new()
            {
                sAxis = this.AxisFirmRef
            };
            // The board loads its defaults first, and SendAxisDriverParameters then overwrites the
            // configured registers.
            BoardDriver.ExecuteBoardCommand(boardData);
        }

        private void SendAxisDriverParameters()
        {
            // Writes the values LoadAxisParameters cached, so the parameter-file values reach the
            // driver only if it ran first.
            WriteRegister(MotorDriverL6470_Registers.RegisterRef.FS_SPD, REGVAL_FS_SPD);
            WriteRegister(MotorDriverL6470_Registers.RegisterRef.KVAL_ACC, REGVAL_KVAL_ACC);
            WriteRegister(MotorDriverL6470_Registers.RegisterRef.KVAL_DEC, REGVAL_KVAL_DEC);
            WriteRegister(MotorDriverL6470_Registers.RegisterRef.KVAL_HOLD, REGVAL_KVAL_HOLD);
            WriteRegister(MotorDriverL6470_Registers.RegisterRef.KVAL_RUN, REGVAL_KVAL_RUN);
            WriteRegister(MotorDriverL6470_Registers.RegisterRef.OCD_TH, REGVAL_OCD_TH);
            WriteRegister(MotorDriverL6470_Registers.RegisterRef.STALL_TH, REGVAL_STALL_TH);
            WriteRegister(MotorDriverL6470_Registers.RegisterRef.ST_SLP, REGVAL_ST_SLP);
            WriteRegister(MotorDriverL6470_Registers.RegisterRef.FN_SLP_ACC, REGVAL_FN_SLP_ACC);
            WriteRegister(MotorDriverL6470_Registers.RegisterRef.FN_SLP_DEC, REGVAL_FN_SLP_DEC);
            WriteRegister(MotorDriverL6470_Registers.RegisterRef.CONFIG, REGVAL_CONFIG);
            WriteRegister(MotorDriverL6470_Registers.RegisterRef.INT_SPEED, REGVAL_INT_SPEED);
            WriteRegister(MotorDriverL6470_Registers.RegisterRef.STEP_MODE, REGVAL_STEP_MODE);
        }

        private void InitAxisOnFirstCall()
        {
            // Guard used at the top of the low-level board calls; it does nothing after a
            // successful InitAxisDriver until a board reset clears the flag.
            if (!isDriverInitDone) InitAxisDriver();
        }

        private const ulong RevFirmwareDriverInternalTick = 4000000;       // 4MHz clock

        private const uint RevFirmwareDriverHomeSearchSpeedRegisterK = 0x10000000;   // See MotorDriverL6470_SetSpdTimerTimCounter_Param() in firmware
        private const uint RevFirmwareDriverMaxSpeedRegisterK = 0x40000;             // See MotorDriverL6470_Set_MAX_SPEED() in firmware

        private const ulong RevFirmwareDriverAccDecRegisterK = 0x10000000000;         // See MotorDriverL6470_SetAccTimerDecTimCounter_Param() in firmware

        private const uint RevFirmwareDriverIntersectSpeedRegisterK = 0x04000000;    // See MotorDriverL6470_SetIntSpd() in firmware

        private const ushort FirmwareDriverPosRegisterWidth = 22;
        /// <summary>
        /// Bit 21 of the 22-bit position register: 0x200000.
        /// </summary>
        private const uint FirmwareDriverPosRegisterSignBitMask = 1 << (FirmwareDriverPosRegisterWidth - 1);
        /// <summary>
        /// Bits 22 to 31, 0xFFC00000, are ORed in to sign-extend a negative register value to 32
        /// bits.
        /// </summary>
        private const uint FirmwareDriverPosRegisterSignReplicMaskToInt32 = 0xFFFFFFFF ^ ((1 << FirmwareDriverPosRegisterWidth) - 1);

        private void OnBoardDriverUcReset()
        {
            // Raised by the board after a microcontroller reset, so the next low-level call
            // reconfigures the driver.
            isDriverInitDone = false;
        }

        public void TraceMotorDriverRegisters()
        {
            // Each read goes through ReadRegister and may trigger lazy initialisation. ABS_POS is
            // traced raw, without the 22-bit sign extension.
            uint accConsumption = ReadRegister(MotorDriverL6470_Registers.RegisterRef.ACC);
            uint decConsumption = ReadRegister(MotorDriverL6470_Registers.RegisterRef.DEC);
            uint maxSpeedConsumption = ReadRegister(MotorDriverL6470_Registers.RegisterRef.MAX_SPEED);
            uint statusRegister = ReadRegister(MotorDriverL6470_Registers.RegisterRef.STATUS);
            uint absPosition = ReadRegister(MotorDriverL6470_Registers.RegisterRef.ABS_POS);

            _traceInfoCallClassMethod(nameof(TraceMotorDriverRegisters), $"AccelerationRegister: {accConsumption} (${Microsoft.VisualBasic.Conversion.Hex(accConsumption)}), " +
                $"DecelerationRegister: {decConsumption}(${Microsoft.VisualBasic.Conversion.Hex(decConsumption)}), " +
                $"MaxSpeedRegister: {maxSpeedConsumption}(${Microsoft.VisualBasic.Conversion.Hex(maxSpeedConsumption)}), " +
                $"CurrentPos: {absPosition}(${Microsoft.VisualBasic.Conversion.Hex(absPosition)}), " +
                $"Status: {statusRegister}(${Microsoft.VisualBasic.Conversion.Hex(statusRegister)})");
        }

        private (int motorPos, int encoderPos) readAxisPosition()
        {
            // Do nothing if here missing params
            InitAxisOnFirstCall();

            BData_P_ReadAxisPosition boardData = new()
            {
                sAxis = this.AxisFirmRef
            };
            BoardDriver.ExecuteBoardCommand(boardData);

            // The motor count is sign-extended from the 22-bit register, while the encoder count
            // is used as the board returns it.
            int motorPos = _convertDriverIntPositionToInt32(boardData.rPositionStep);

            int encoderPos = boardData.rPositionEncoder;

            return (motorPos, encoderPos);
        }
    }
}
