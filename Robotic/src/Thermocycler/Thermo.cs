/*
 * Drives one thermocycler board through an IBoardDriver. LoadParameters reads regulation, fan and
 * offset settings into private fields, and Initialize pushes all of them to the board, sets the
 * activation flags and stops every plate's cycle. Cycles stored in Thermocycles are sent step by
 * step and loop by loop, then launched per heating plate. Each plate owns two PIDs: HP1 has 1 and
 * 2, HP2 has 3 and 4, HP3 has 5 and 6. Readings come from three cached board data objects that
 * UpdateStates refreshes at most every 200 ms unless forced, and activation changes are
 * read-modify-write over all eight flags. ThermoID and ThermoBoardDriver must be set before
 * LoadParameters and Initialize, because offset names and every board call depend on them.
 */
using System.Diagnostics;
using CommonData.Managers.XMLParser;
using CommonException;
using CommonException.Data;
using Parameters.Interface;
using Robotic.BoardCommunication;
using Robotic.BoardCommunication.Data;
using Robotic.InputOutputSensors;
using Robotic.RoboticCommand;

namespace Robotic.Thermocycler
{
    /// <summary>
    ///     Class for the main control of a Thermocycler
    /// </summary>
    public class Thermo : ModuleBase, IThermo
    {
        /// <summary>
        /// The constructor never assigns the driver, and no board method checks it for null, so it
        /// must be set through ThermoBoardDriver first.
        /// </summary>
        private IBoardDriver _thermoBoardDriver;

        /// <summary>
        /// Cached PID readings (temperature, PWM, error code, regulated flag for PIDs 1 to 6),
        /// refilled by UpdateStates and read by the Read*PID and ReadRegulationStateHP methods.
        /// </summary>
        private BData_S_ReadTempPID _bdCurrentTempPID { get; set; }

        /// <summary>
        /// Cached supply, fan and six PID activation flags, refilled by UpdateStates and read by
        /// GetActivationStates, ReadActivationPID and GetFanState.
        /// </summary>
        private BData_a_ReadActivationStates _bdActivationStates { get; set; }

        /// <summary>
        /// Cached setpoints for PIDs 1 to 6, refilled by UpdateStates and returned by
        /// GetPIDSetPoints.
        /// </summary>
        private BData_t_ReadTemperatureSetPoint _bdCurrentTempSetPointPID { get; set; }

        private readonly IInputOutputSensors _inputOutputSensors;

        public IBoardDriver ThermoBoardDriver
        {
            get => _thermoBoardDriver;
            set => _thermoBoardDriver = value;
        }

        public CommonDataEnumTypes.ThermoID ThermoID { get; set; }

        /// <summary>
        /// Slots are indexed by (int)HeatingPlateID; a null slot means that plate has no cycle to
        /// send.
        /// </summary>
        public List<ThermoCycle> Thermocycles { get; set; }

        /// <summary>
        /// DateTime.MinValue.Ticks is 0, so the first UpdateStates compares the tick count against
        /// 0 and refreshes unless the tick count is within 200 ms of 0.
        /// </summary>
        private int _lastStatesUpdate = (int)DateTime.MinValue.Ticks;

        #region Parameters

        /// <summary>
        /// All parameter fields stay at their default zero until LoadParameters runs, and
        /// Initialize sends whatever they hold.
        /// </summary>
        private float _param_Kp;
        private float _param_Kd;
        private float _param_Ki;
        private float _param_MaxTemperature;
        private float _param_MinTemperature;

        private float _param_RegulationTolerance;

        //Time in millisecond
        private uint _param_StabilizationTime;

        //Time in millisecond
        private uint _param_MaxTimeError;

        /// <summary>
        /// The two PWM values and two temperature thresholds are always sent together by SetFanPWM.
        /// </summary>
        private byte _param_FanPWMHighSpeed;
        private byte _param_FanPWMLowSpeed;
        private float _param_TempThresholdHigh;
        private float _param_TempThresholdLow;
        /// <summary>
        /// Six offsets in board order: index i is parameter OffsetHP{i/2+1}-{i%2+1}, so 0 is HP1-1,
        /// 1 is HP1-2 and 5 is HP3-2, sent as sOffsetTempPID1 to 6.
        /// </summary>
        private float[] _paramTcTempOffset = new float[6];

        #endregion

        #region Import/Export temperature params

        /// <summary>
        /// Name prefixes used to select parameters for offset import and export.
        /// </summary>
        private List<string> paramsListForImportExport = new List<string>
        {
            "Thermocycler.TemperatureMeasurement."
        };

        #endregion

        /// <summary>
        /// Thermocycler initialization
        /// </summary>
        /// <param name="parametersManager">Is the parameters manager used to get the settings to use. same for all didn't we may used an aggregated to distinct recuperation</param>
        /// <param name="cmdManager">Is the command manager used to manage return of the command send to the hardware.
        /// It may be the same instance for all modules if we want to add a kind of queuing system</param>
        /// <param name="inputOutputSensors"></param>
        public Thermo(IParametersManager parametersManager, IRoboticCmdManager cmdManager, IInputOutputSensors inputOutputSensors) :
            base(parametersManager, cmdManager)
        {
            // Three slots are needed because SendCycleSteps, SendCycleLoops and SendLaunchCycle
            // index this list with (int)HP.
            Thermocycles = new List<ThermoCycle> { null, null, null };
            _bdCurrentTempPID = new BData_S_ReadTempPID();
            _bdActivationStates = new BData_a_ReadActivationStates();
            _bdCurrentTempSetPointPID = new BData_t_ReadTemperatureSetPoint();

            // Both read requests are built once here with PID code '0' and then reused by every
            // UpdateStates call.
            _bdCurrentTempPID.sCodePID = '0';
            _bdCurrentTempSetPointPID.sCodePID = '0';
            _inputOutputSensors = inputOutputSensors;
        }

        /// <summary>
        /// Initialize the module
        /// </summary>
        public override void Initialize()
        {
            // The base initialization runs before any board command is sent.
            base.Initialize();

            //Send parameters
            SetKpKiKd(_param_Kp, _param_Ki, _param_Kd);
            SetFanPWM(_param_FanPWMHighSpeed, _param_FanPWMLowSpeed, _param_TempThresholdHigh,
                _param_TempThresholdLow);
            SetTemperatureParameters(_param_MinTemperature, _param_MaxTemperature, _param_RegulationTolerance,
                _param_StabilizationTime, _param_MaxTimeError);
            // Turns on the supply and fan and switches off all six PIDs, so no plate is regulating
            // after initialization.
            SetActivationStates(true, true, false, false, false, false, false, false);
            SetTemperatureOffsets(_paramTcTempOffset);

            // Stops any cycle the board might still be running on the three plates.
            StopAllCycles();

            // The status changes to Initialized only after every board command above has been
            // issued.
            ChangeStatus(false, CommonDataEnumTypes.ModuleStatus.Initialized);
        }

        /// <summary>
        /// Load (from parameters) the parameters for the class
        /// </summary>
        public void LoadParameters()
        {
            // Any lookup or conversion failure is traced and turned into one ManagedException with
            // ErrorLoadingParameter; fields read before the failure keep their new values.
            try
            {
                _param_Kp = ParametersManager
                    .GetParameter("Thermocycler.TemperatureRegulation.Kp").GetValue().GetSingle();
                _param_Ki = ParametersManager
                    .GetParameter("Thermocycler.TemperatureRegulation.Ki").GetValue().GetSingle();
                _param_Kd = ParametersManager
                    .GetParameter("Thermocycler.TemperatureRegulation.Kd").GetValue().GetSingle();
                _param_MaxTemperature = ParametersManager
                    .GetParameter("Thermocycler.TemperatureRegulation.MaxTemperature").GetValue().GetSingle();
                _param_MinTemperature = ParametersManager
                    .GetParameter("Thermocycler.TemperatureRegulation.MinTemperature").GetValue().GetSingle();
                _param_RegulationTolerance = ParametersManager.GetParameter(
                        "Thermocycler.TemperatureRegulation.RegulationTolerance").GetValue()
                    .GetSingle();
                _param_StabilizationTime = ParametersManager
                    .GetParameter("Thermocycler.TemperatureRegulation.StabilizationTime").GetValue()
                    .GetUInt32();
                _param_MaxTimeError = ParametersManager
                    .GetParameter("Thermocycler.TemperatureRegulation.MaxTimeError")
                    .GetValue().GetUInt32();

                // The offsets are read inside the same try, so their failures map to the same
                // error, and their names depend on ThermoID being set already.
                LoadOffsetsTemperatureParameters();

                _param_FanPWMHighSpeed = ParametersManager.GetParameter("Thermocycler.FanPWMHighSpeed")
                    .GetValue().GetByte();
                _param_FanPWMLowSpeed = ParametersManager.GetParameter("Thermocycler.FanPWMLowSpeed")
                    .GetValue().GetByte();
                _param_TempThresholdHigh = ParametersManager
                    .GetParameter("Thermocycler.FanTemperatureThresholdHigh").GetValue().GetSingle();
                _param_TempThresholdLow = ParametersManager
                    .GetParameter("Thermocycler.FanTemperatureThresholdLow").GetValue().GetSingle();
            }
            catch (Exception exception)
            {
                Trace.TraceError("Impossible to read thermocycler parameter : " + exception.Message);
                throw new ManagedException(ErrorCodes.ErrorLoadingParameter,
                    "Impossible to load a parameter");
            }
        }

        /// <summary>
        /// Load/Refresh offsets temperature from parameters file.
        /// </summary>
        private void LoadOffsetsTemperatureParameters()
        {
            // Example: index 3 reads OffsetHP2-2 (3/2+1 = 2, 3%2+1 = 2) for the current ThermoID,
            // such as Thermocycler.TemperatureMeasurement.TC1.OffsetHP2-2.
            for (int index = 0; index < 6; index++)
            {
                _paramTcTempOffset[index] = ParametersManager
                    .GetParameter($"Thermocycler.TemperatureMeasurement.{ThermoID}.OffsetHP{index / 2 + 1}-{index % 2 + 1}")
                    .GetValue().GetSingle();
            }
        }

        /// <summary>
        /// Gets the min and max allowed temperature for programming.
        /// </summary>
        /// <returns>The min and max temperature.</returns>
        public (float min, float max) GetTemperatureRange() => (_param_MinTemperature, _param_MaxTemperature);

        #region Board Cmd Functions

        private void SetKpKiKd(float Kp, float Ki, float Kd)
        {
            BData_K_WriteParameters bData = new BData_K_WriteParameters();
            bData.sPIDNumber = '0';
            bData.sKp = Kp;
            bData.sKi = Ki;
            bData.sKd = Kd;

            ThermoBoardDriver.ExecuteBoardCommand(bData);
        }

        private void SetFanPWM(byte fanPwmHSpd, byte fanPwmLSpd, float tempHigh, float tempLow)
        {
            BData_h_WriteFanPWM bData = new BData_h_WriteFanPWM();
            bData.sFanPWMHighSpeed = fanPwmHSpd;
            bData.sFanPWMLowSpeed = fanPwmLSpd;
            bData.sTempThresholdHigh = tempHigh;
            bData.sTempThresholdLow = tempLow;

            ThermoBoardDriver.ExecuteBoardCommand(bData);
        }

        private void SetTemperatureOffsets(float[] TempOffsets)
        {
            var bData = new BData_F_WriteTcTempOffset();

            bData.sOffsetTempPID1 = TempOffsets[0];
            bData.sOffsetTempPID2 = TempOffsets[1];
            bData.sOffsetTempPID3 = TempOffsets[2];
            bData.sOffsetTempPID4 = TempOffsets[3];
            bData.sOffsetTempPID5 = TempOffsets[4];
            bData.sOffsetTempPID6 = TempOffsets[5];

            ThermoBoardDriver.ExecuteBoardCommand(bData);
        }

        public void SetTemperatureParameters(float minTemp, float maxTemp, float regulationTolerance,
            uint stabilizationTime,
            uint maxTimeError)
        {
            BData_P_WriteParameters bData = new BData_P_WriteParameters();
            bData.sRegulationTolerance = regulationTolerance;
            // Milliseconds become whole seconds by integer division and are clamped to the ushort
            // range: 90500 ms sends 90, 70000000 ms gives 70000 and sends 65535.
            bData.sStabilizationTime = (ushort)Math.Min(65535, stabilizationTime / 1000);
            bData.sMaxTimeError = (ushort)Math.Min(65535, maxTimeError / 1000);
            bData.sMaxTemperature = maxTemp;
            bData.sMinTemperature = minTemp;

            ThermoBoardDriver.ExecuteBoardCommand(bData);
        }

        /// <summary>
        /// Change the max timeout for the thermoregulation
        /// </summary>
        /// <param name="newMaxTimeError">New max timeout for the thermoregulation
        /// If null, we reset the value of the parameters</param>
        public void ChangeThermoRegulationTimeout(uint? newMaxTimeError)
        {
            // A null argument restores the timeout loaded by LoadParameters; either way all five
            // temperature parameters are sent again, the other four from their loaded values.
            if (newMaxTimeError == null)
            {
                newMaxTimeError = _param_MaxTimeError;
            }

            SetTemperatureParameters(_param_MinTemperature, _param_MaxTemperature, _param_RegulationTolerance,
                _param_StabilizationTime, (uint)newMaxTimeError);
        }

        /// <summary>
        /// Writes one step of one plate's cycle program; SendCycleSteps calls this once per step in
        /// list order.
        /// </summary>
        public void SetCycleStep(CommonDataEnumTypes.HeatingPlateID HP, byte cycleStep, ushort duration, float tempsol,
            float slopesol)
        {
            BData_G_WriteCycleStep bData_G = new BData_G_WriteCycleStep();
            bData_G.sHeatingPlate = HP;
            bData_G.sIdStep = cycleStep;
            bData_G.sDuration = duration;
            bData_G.sTempHP = tempsol;
            bData_G.sSlopeHP = slopesol;

            ThermoBoardDriver.ExecuteBoardCommand(bData_G);
        }

        public void GetCycleStep(CommonDataEnumTypes.HeatingPlateID HP, byte cycleStep)
        {
            BData_g_ReadCycleSteps bData = new BData_g_ReadCycleSteps();
            bData.sHeatingPlate = HP;
            bData.sStep = cycleStep;

            ThermoBoardDriver.ExecuteBoardCommand(bData);
        }

        /// <summary>
        /// Writes one loop definition for one plate; the loop repeats niteration times between the
        /// two given step ids.
        /// </summary>
        public void SetCycleLoop(CommonDataEnumTypes.HeatingPlateID HP, byte cycleLoop, byte niteration, byte idStartLoop,
            byte idEndLoop)
        {
            BData_I_WriteCycleLoop bData_I = new BData_I_WriteCycleLoop();
            bData_I.sHeatingPlate = HP;
            bData_I.sIdLoop = cycleLoop;
            bData_I.sNbIter = niteration;
            bData_I.sIdStartLoop = idStartLoop;
            bData_I.sIdEndLoop = idEndLoop;

            ThermoBoardDriver.ExecuteBoardCommand(bData_I);
        }

        /// <summary>
        /// The same command both starts and stops a plate's cycle: activation false stops it.
        /// </summary>
        public void LaunchCycle(CommonDataEnumTypes.HeatingPlateID HP, byte NbLoops, byte idEndCycle, bool activation)
        {
            BData_E_WriteActivationCycle bData_E = new BData_E_WriteActivationCycle();
            bData_E.sHeatingPlate = HP;
            bData_E.sNbLoop = NbLoops;
            bData_E.sIdEC = idEndCycle;
            bData_E.sActivation = activation;

            ThermoBoardDriver.ExecuteBoardCommand(bData_E);
        }

        /// <summary>
        /// Sends a stop with zero loops and end id 0 for each of the three plates, whatever their
        /// current state.
        /// </summary>
        public void StopAllCycles()
        {
            LaunchCycle(CommonDataEnumTypes.HeatingPlateID.HP1, 0, 0, false);
            LaunchCycle(CommonDataEnumTypes.HeatingPlateID.HP2, 0, 0, false);
            LaunchCycle(CommonDataEnumTypes.HeatingPlateID.HP3, 0, 0, false);
        }

        /// <summary>
        /// Reads the board directly rather than the cache, then returns in order whether the cycle
        /// has ended, the steps since start, whether the plate is in error, and the error id.
        /// </summary>
        public (bool started, ushort numberLoops, bool complete, byte id) GetCycleStates(
            CommonDataEnumTypes.HeatingPlateID HP)
        {
            BData_e_ReadCycleState bData = new BData_e_ReadCycleState();
            bData.sHeatingPlate = HP;

            ThermoBoardDriver.ExecuteBoardCommand(bData);

            bool isCycleEnded = bData.rIsCycleEnded;
            bool isHPInError = bData.rErrorHeatingPlate;
            byte errorID = bData.rIdError;
            ushort currentCycleStep = bData.rStepsSinceStart;

            return (isCycleEnded, currentCycleStep, isHPInError, errorID);
        }

        /// <summary>
        /// Updates the internal state of this Thermo object in a throttled way
        /// (only issues the cmds to the board every 200 ms).
        /// 
        /// Does a forced update now, if the states are too old.
        /// </summary>
        /// <param name="force"></param>
        public void UpdateStates(bool force = false)
        {
            // With a disabled driver the caches keep their last contents, so every cached reader
            // returns stale or default values.
            if (ThermoBoardDriver.IsDisabled)
            {
                return;
            }

            int now = Environment.TickCount;
            // Environment.TickCount wraps around, and the subtraction of two ints, read as
            // unsigned, keeps the elapsed time right across the wrap.
            if (force || (TimeSpan.FromMilliseconds(unchecked((uint)(now - _lastStatesUpdate))) > TimeSpan.FromMilliseconds(200)))
            {
                // The timestamp is stored before the three reads, so if one of them throws, a
                // non-forced call within the next 200 ms still skips the refresh.
                _lastStatesUpdate = now;
                // Example of the throttle: last refresh at tick 1000; a call at 1150 (150 ms) is
                // skipped, while one at 1201 (201 ms) refreshes all three caches.
                ThermoBoardDriver.ExecuteBoardCommand(_bdCurrentTempPID);
                ThermoBoardDriver.ExecuteBoardCommand(_bdActivationStates);
                ThermoBoardDriver.ExecuteBoardCommand(_bdCurrentTempSetPointPID);
            }
        }

        /// <summary>
        /// Reads only the cache, so callers get values from the last UpdateStates; any pid outside
        /// '1' to '6' gives false.
        /// </summary>
        public bool ReadRegulationStatePID(char pid)
        {
            switch (pid)
            {
                case '1': return _bdCurrentTempPID.rIsRegulatedPID1;
                case '2': return _bdCurrentTempPID.rIsRegulatedPID2;
                case '3': return _bdCurrentTempPID.rIsRegulatedPID3;
                case '4': return _bdCurrentTempPID.rIsRegulatedPID4;
                case '5': return _bdCurrentTempPID.rIsRegulatedPID5;
                case '6': return _bdCurrentTempPID.rIsRegulatedPID6;
                default: return false;
            }
        }

        /// <summary>
        /// A plate counts as regulated only when both of its PIDs are; an unknown plate gives
        /// false.
        /// </summary>
        public bool ReadRegulationStateHP(CommonDataEnumTypes.HeatingPlateID HP)
        {
            switch (HP)
            {
                case CommonDataEnumTypes.HeatingPlateID.HP1:
                    return _bdCurrentTempPID.rIsRegulatedPID1 && _bdCurrentTempPID.rIsRegulatedPID2;
                case CommonDataEnumTypes.HeatingPlateID.HP2:
                    return _bdCurrentTempPID.rIsRegulatedPID3 && _bdCurrentTempPID.rIsRegulatedPID4;
                case CommonDataEnumTypes.HeatingPlateID.HP3:
                    return _bdCurrentTempPID.rIsRegulatedPID5 && _bdCurrentTempPID.rIsRegulatedPID6;
                default: return false;
            }
        }

        /// <summary>
        /// Index 0 of the activation array is PID '1'; unknown pid codes give false.
        /// </summary>
        public bool ReadActivationPID(char pid)
        {
            switch (pid)
            {
                case '1': return _bdActivationStates.rPidActivation[0];
                case '2': return _bdActivationStates.rPidActivation[1];
                case '3': return _bdActivationStates.rPidActivation[2];
                case '4': return _bdActivationStates.rPidActivation[3];
                case '5': return _bdActivationStates.rPidActivation[4];
                case '6': return _bdActivationStates.rPidActivation[5];
                default: return false;
            }
        }

        /// <summary>
        /// Unknown pid codes give 0, which cannot be told apart from a PID reporting error 0.
        /// </summary>
        public byte ReadErrorPID(char pid)
        {
            switch (pid)
            {
                case '1': return _bdCurrentTempPID.rErrorPID1;
                case '2': return _bdCurrentTempPID.rErrorPID2;
                case '3': return _bdCurrentTempPID.rErrorPID3;
                case '4': return _bdCurrentTempPID.rErrorPID4;
                case '5': return _bdCurrentTempPID.rErrorPID5;
                case '6': return _bdCurrentTempPID.rErrorPID6;
                default: return 0;
            }
        }

        /// <summary>
        /// Unknown pid codes return 0.0, the same as a genuine reading of zero degrees.
        /// </summary>
        public float ReadTempPID(char pid)
        {
            switch (pid)
            {
                case '1': return _bdCurrentTempPID.rTempPID1;
                case '2': return _bdCurrentTempPID.rTempPID2;
                case '3': return _bdCurrentTempPID.rTempPID3;
                case '4': return _bdCurrentTempPID.rTempPID4;
                case '5': return _bdCurrentTempPID.rTempPID5;
                case '6': return _bdCurrentTempPID.rTempPID6;
                default: return 0.0f;
            }
        }

        /// <summary>
        /// Unknown pid codes return a PWM of 0.
        /// </summary>
        public UInt16 ReadPwmPID(char pid)
        {
            switch (pid)
            {
                case '1': return _bdCurrentTempPID.rPwmPID1;
                case '2': return _bdCurrentTempPID.rPwmPID2;
                case '3': return _bdCurrentTempPID.rPwmPID3;
                case '4': return _bdCurrentTempPID.rPwmPID4;
                case '5': return _bdCurrentTempPID.rPwmPID5;
                case '6': return _bdCurrentTempPID.rPwmPID6;
                default: return 0;
            }
        }

        /// <summary>
        /// All eight flags are written in one command, so a caller changing one flag must pass the
        /// current values of the other seven, as SetPIDRegulation, SetHPRegulation and ActivateFan
        /// do.
        /// </summary>
        public void SetActivationStates(bool sup, bool fan, bool pid1, bool pid2, bool pid3, bool pid4, bool pid5,
            bool pid6)
        {
            BData_A_WriteActivationStates bData = new BData_A_WriteActivationStates();
            bData.sAlimActivation = sup;
            bData.sVntActivation = fan;
            bData.sPidActivation[0] = pid1;
            bData.sPidActivation[1] = pid2;
            bData.sPidActivation[2] = pid3;
            bData.sPidActivation[3] = pid4;
            bData.sPidActivation[4] = pid5;
            bData.sPidActivation[5] = pid6;

            ThermoBoardDriver.ExecuteBoardCommand(bData);
        }

        #endregion

        #region Thermocycler functions

        /// <summary>
        /// Returns 1 when the plate has no cycle or no step list, and 0 otherwise; an empty step
        /// list returns 0 without sending anything.
        /// </summary>
        public int SendCycleSteps(CommonDataEnumTypes.HeatingPlateID HP)
        {
            ThermoCycle monCycle = Thermocycles[(int)HP];
            if ((monCycle == null) || (monCycle.StepsList == null))
            { return 1; }
            else
            {
                foreach (Step oneStep in monCycle.StepsList)
                {
                    // Each step keeps its own Id, so the board receives the ids stored in the list
                    // rather than list positions.
                    SetCycleStep(HP, oneStep.Id, oneStep.Duration, oneStep.TempHP, oneStep.SlopeHP);
                }
            }

            return 0;
        }

        /// <summary>
        /// Same contract as SendCycleSteps: 1 when the plate has no cycle or no loop list, 0
        /// otherwise.
        /// </summary>
        public int SendCycleLoops(CommonDataEnumTypes.HeatingPlateID HP)
        {
            ThermoCycle monCycle = Thermocycles[(int)HP];
            if ((monCycle == null) || (monCycle.LoopsList == null))
            { return 1; }
            else
            {
                foreach (Loop oneLoop in monCycle.LoopsList)
                {
                    SetCycleLoop(HP, oneLoop.Id, oneLoop.NbIter, oneLoop.IdStartLoop, oneLoop.IdEndLoop);
                }
            }

            return 0;
        }

        /// <summary>
        /// The three flags map by position to (int)HP, so the HeatingPlateID values must be 0 to 2
        /// for HpState and Thermocycles to be indexed correctly.
        /// </summary>
        public void SendLaunchCycle(bool HP1State, bool HP2State, bool HP3State)
        {
            List<bool> HpState = new List<bool> { HP1State, HP2State, HP3State };
            foreach (CommonDataEnumTypes.HeatingPlateID HP in Enum.GetValues<CommonDataEnumTypes.HeatingPlateID>())
            {
                ThermoCycle monCycle = Thermocycles[(int)HP];
                if ((monCycle != null) && (monCycle.LoopsList != null) && (monCycle.StepsList != null))
                {
                    // The end id is the last step position: a cycle with 5 steps and 2 loops
                    // launches with NbLoops 2 and end id 4.
                    LaunchCycle(HP, (byte)monCycle.LoopsList.Count, (byte)(monCycle.StepsList.Count - 1), HpState[(int)HP]);
                }
                else
                {
                    // A plate without both lists is stopped rather than left running, whatever its
                    // HpState flag says.
                    LaunchCycle(HP, 0, 0, false);
                }
            }
        }

        /// <summary>
        /// The setpoint goes straight to the board; it is not checked here against
        /// GetTemperatureRange.
        /// </summary>
        public void SetTemperature(char pid, float temperature)
        {
            BData_T_WriteTemperatureSetPoint bData = new BData_T_WriteTemperatureSetPoint();
            bData.sCodePID = pid;
            bData.sTemperature = temperature;

            ThermoBoardDriver.ExecuteBoardCommand(bData);
        }

        public void SetPIDRegulation(char pid, bool activation)
        {
            bool sup, fan, pid1, pid2, pid3, pid4, pid5, pid6;
            // A forced refresh first, so the seven flags written back unchanged reflect the board
            // now and not a cache up to 200 ms old.
            GetActivationStates(out sup, out fan, out pid1, out pid2, out pid3, out pid4, out pid5, out pid6, true);
            switch (pid)
            {
                case '1':
                    pid1 = activation;
                    break;
                case '2':
                    pid2 = activation;
                    break;
                case '3':
                    pid3 = activation;
                    break;
                case '4':
                    pid4 = activation;
                    break;
                case '5':
                    pid5 = activation;
                    break;
                case '6':
                    pid6 = activation;
                    break;
                default:
                    // An unknown pid returns before anything is written, so the board's activation
                    // states stay untouched.
                    return;
            }
            SetActivationStates(sup, fan, pid1, pid2, pid3, pid4, pid5, pid6);
        }

        /// <summary>
        /// Returns the cached setpoint from the last UpdateStates; unknown pid codes give 0.
        /// </summary>
        public float GetPIDSetPoints(char pid)
        {
            switch (pid)
            {
                case '1': return _bdCurrentTempSetPointPID.rTempPID1;
                case '2': return _bdCurrentTempSetPointPID.rTempPID2;
                case '3': return _bdCurrentTempSetPointPID.rTempPID3;
                case '4': return _bdCurrentTempSetPointPID.rTempPID4;
                case '5': return _bdCurrentTempSetPointPID.rTempPID5;
                case '6': return _bdCurrentTempSetPointPID.rTempPID6;
                default: return 0;
            }
        }

        public void SetHPRegulation(CommonDataEnumTypes.HeatingPlateID HP, bool activation)
        {
            bool sup, fan, pid1, pid2, pid3, pid4, pid5, pid6;
            // Reads the current flags with a forced refresh so that only this plate's two PIDs
            // change.
            GetActivationStates(out sup, out fan, out pid1, out pid2, out pid3, out pid4, out pid5, out pid6, true);
            switch (HP)
            {
                case CommonDataEnumTypes.HeatingPlateID.HP1:
                    pid1 = activation;
                    pid2 = activation;
                    break;
                case CommonDataEnumTypes.HeatingPlateID.HP2:
                    pid3 = activation;
                    pid4 = activation;
                    break;
                case CommonDataEnumTypes.HeatingPlateID.HP3:
                    pid5 = activation;
                    pid6 = activation;
                    break;
            }
            // Unlike SetPIDRegulation, an unknown plate still reaches this write, sending back the
            // states just read.
            SetActivationStates(sup, fan, pid1, pid2, pid3, pid4, pid5, pid6);
        }

        /// <summary>
        /// Both simulation entry points always throw on this class.
        /// </summary>
        public bool ThermocyclerModule1_Simulation()
        {
            throw new NotImplementedException("ThermocyclerModule1_Simulation : function should only be used for simulation setting");
        }

        public bool ThermocyclerModule2_Simulation()
        {
            throw new NotImplementedException("ThermocyclerModule2_Simulation : function should only be used for simulation setting");
        }

        #endregion

        #region CommandManager Functions

        /// <summary>
        /// Delegates to the shared command manager from the base class.
        /// </summary>
        public IRoboticCmd WaitEndCmd(IRoboticCmd cmd, int timeout, bool throwException = false)
        {
            return CommandManager.WaitEndCmd(cmd, timeout, throwException);
        }

        #endregion

        #region Communication with IO Board

        /// <summary>
        /// Power ON/OFF the Thermocycler fan
        /// </summary>
        /// <param name="activate">Determine if the fan is ON or OFF</param>
        public void ActivateFan(bool activate)
        {
            bool sup, fan, pid1, pid2, pid3, pid4, pid5, pid6;
            GetActivationStates(out sup, out fan, out pid1, out pid2, out pid3, out pid4, out pid5, out pid6, true);
            // Skips the board write when the fan already reports the requested state.
            if (activate == fan)
            {
                // We don't need to send the change order, its already correct
                return;
            }
            // The other seven flags come from the forced read above, so only the fan state
            // changes.
            SetActivationStates(sup, activate, pid1, pid2, pid3, pid4, pid5, pid6);
        }

        /// <summary>
        /// Get the state of the Thermocycler fan
        /// </summary>
        /// <returns>
        ///  CommonDataEnumTypes.FanStatus.On for ON.
        ///  CommonDataEnumTypes.FanStatus.Off for OFF.
        /// </returns>
        public CommonDataEnumTypes.FanStatus GetFanState()
        {
            // Uses the cached activation state, so the result is as old as the last UpdateStates.
            if (!_bdActivationStates.rVntActivation)
            {
                return CommonDataEnumTypes.FanStatus.Off;
            }

            return CommonDataEnumTypes.FanStatus.On;
        }

        /// <summary>
        /// Determines if the lid was locked when it was launched
        /// </summary>
        /// <returns>
        ///  CommonDataEnumTypes.LidLockStatus.LID_LOCK_CLOSED, for closed.
        ///  CommonDataEnumTypes.LidLockStatus.NotLocked, for opened.
        /// </returns>
        public CommonDataEnumTypes.LidLockStatus GetLidLockState()
        {
            // Refreshes the sensors for this thermocycler before reading; only TC1 and TC2 have
            // lid sensors here, and any other id reports NotLocked.
            _inputOutputSensors.ReadThermoSensors(ThermoID);

            switch (ThermoID)
            {
                case CommonDataEnumTypes.ThermoID.TC1:
                    return _inputOutputSensors.LockedLid1Sensor;
                case CommonDataEnumTypes.ThermoID.TC2:
                    return _inputOutputSensors.LockedLid2Sensor;
                default:
                    return CommonDataEnumTypes.LidLockStatus.NotLocked;
            }
        }

        public CommonDataEnumTypes.LidUnlockStatus GetLidUnlockState()
        {
            // Same refresh as GetLidLockState; ids other than TC1 and TC2 report NotUnlocked.
            _inputOutputSensors.ReadThermoSensors(ThermoID);

            switch (ThermoID)
            {
                case CommonDataEnumTypes.ThermoID.TC1:
                    return _inputOutputSensors.UnlockedLid1Sensor;
                case CommonDataEnumTypes.ThermoID.TC2:
                    return _inputOutputSensors.UnlockedLid2Sensor;
                default:
                    return CommonDataEnumTypes.LidUnlockStatus.NotUnlocked;
            }
        }

        private void GetActivationStates(out bool sup, out bool fan, out bool pid1, out bool pid2, out bool pid3, out bool pid4, out bool pid5, out bool pid6, bool force = false)
        {
            // Every caller in this class passes force true; with a disabled driver the refresh is
            // skipped and cached flags are returned.
            UpdateStates(force);

            sup = _bdActivationStates.rAlimActivation;
            fan = _bdActivationStates.rVntActivation;
            pid1 = _bdActivationStates.rPidActivation[0];
            pid2 = _bdActivationStates.rPidActivation[1];
            pid3 = _bdActivationStates.rPidActivation[2];
            pid4 = _bdActivationStates.rPidActivation[3];
            pid5 = _bdActivationStates.rPidActivation[4];
            pid6 = _bdActivationStates.rPidActivation[5];
        }

        /// <summary>
        /// Determines the others temperatures of the Thermocycler
        /// </summary>
        /// <returns>
        ///     tupple items:
        ///     float: HeatSink temperature
        ///     float: Board temperature
        /// </returns>
        public (float sup, float module) GetOtherTemperatures()
        {
            // A new read is issued on every call, with no throttling or caching.
            BData_s_ReadOtherDatas bOtherDatas = new BData_s_ReadOtherDatas();
            ThermoBoardDriver.ExecuteBoardCommand(bOtherDatas);
            float heatSinktemperature = bOtherDatas.rHeatsinkTemperature;
            float boardTemperature = bOtherDatas.rBoardTemperature;
            return (heatSinktemperature, boardTemperature);
        }

        #endregion

        #region Import/Export temperature

        public float[] GetOffsetsTemperature()
        {
            // Returns the internal array itself, so a caller that edits it changes the offsets the
            // next Initialize sends.
            return _paramTcTempOffset;
        }

        public void SaveOffsetsTemperature(float[] values)
        {
            // Persists the values as adjusted, then Initialize resends every parameter, offsets
            // included.
            SetOffsets(values, true);
            Initialize();
        }

        public void ResetOffsetsTemperature()
        {
            // Writes six zero offsets marked as not adjusted, then resends everything to the
            // board.
            SetOffsets(new float[6], false);
            Initialize();
        }

        public void ImportOffsetsTemperature(string filename)
        {
            byte[] readBinaryFile = File.ReadAllBytes(filename);
            var (parsedParameters, hashKey) = ParametersManager.ParseJsonData(readBinaryFile);
            // A hash mismatch throws before any parameter is changed.
            if (ParametersManager.ComputeHashKey(parsedParameters) != hashKey)
            {
                throw new ManagedException(ErrorCodes.LoadedCorruptedParameters, "Instrument parameters are corrupted");
            }

            // Keeps only adjustable parameters whose names start with a listed prefix; parameters
            // for either thermocycler in the file are kept at this point.
            var tcParams = parsedParameters.FindAll(a => paramsListForImportExport.Any(x => a.Name.StartsWith(x)) && a.Kind == ParameterKind.Adjustable);
            if (tcParams.Count <= 0)
            {
                throw new ManagedException("No Thermo Offset parameters found!");
            }

            foreach (Parameters.Manager.Parameter param in tcParams)
            {
                // Renaming points a parameter exported from the other thermocycler at this one, so
                // with ThermoID TC2, TC1.OffsetHP1-1 is stored as TC2.OffsetHP1-1.
                param.Name = RenameParameter(param.Name);
                ParametersManager.SetParameter(param);
            }
            ParametersManager.Update();
            // The offsets are reloaded from the updated parameters before Initialize sends them to
            // the board.
            LoadOffsetsTemperatureParameters();
            Initialize();
        }

        private string RenameParameter(string name)
        {
            // A name is changed only when exactly one TC1 or TC2 occurs in it; names with none, or
            // with both, are returned unchanged.
            var pattern = @"TC1|TC2";
            var match = System.Text.RegularExpressions.Regex.Matches(name, pattern);
            if (match.Count != 1) return name;
            return name.Replace(match[0].Value, ThermoID.ToString());
        }

        public void ExportOffsetsTemperature(float[] values, string fullName)
        {
            // The values are saved and sent to the board before the file is written, so they
            // remain applied even if the export then throws.
            SaveOffsetsTemperature(values);
            var parameters = new List<IParameter>();
            foreach (var item in paramsListForImportExport)
            {
                // Keeps only parameters whose names contain this ThermoID, so the file holds this
                // thermocycler's offsets.
                var list = ParametersManager.GetAdjustableParametersList(item).Where(e => e.Name.Contains($"{ThermoID}")).ToList();
                parameters.AddRange(list);
            }
            if (parameters.Count <= 0)
            {
                throw new ManagedException($"No Thermo Offset parameters found for {ThermoID}!");
            }

            var output = ParametersManager.GetSerializedParameters(parameters);
            File.WriteAllBytes(fullName, output);
        }

        private void SetOffsets(float[] values, bool isAdjusted)
        {
            int length = values.Length;
            // The number of entries written follows values.Length, using the same index-to-name
            // mapping as LoadOffsetsTemperatureParameters.
            for (int index = 0; index < length; index++)
            {
                var param = ParametersManager
                    .GetParameter($"Thermocycler.TemperatureMeasurement.{ThermoID}.OffsetHP{index / 2 + 1}-{index % 2 + 1}");
                param.Value = values[index];
                param.IsAdjusted = isAdjusted;
                ParametersManager.SetParameter(param);
            }
            ParametersManager.Update();
            // Keeps the caller's array as the offset cache, and SetTemperatureOffsets reads six
            // entries from it, so values must hold at least six.
            _paramTcTempOffset = values;
        }
        #endregion
    }
}
