/*
 * Wraps a real axis driver and, when the parent module reports itself simulated, replaces homing,
 * millimetre moves, position reads and home-sensor checks with an in-memory position kept in
 * microsteps. When the module is not simulated, those calls go through SimulateMethod with the
 * real call plus alternatives tagged OUTPUT and ThrowException. Most other members forward
 * straight to the wrapped driver. Simulated moves and homing hand their work to the command
 * manager's RunCmd and update the shared fields _currentPosMicroSteps and _positionOK, which
 * AxisPositionOK, GetPositionMm and HomeSensorActive then read. Unit conversions always come from
 * the wrapped driver, so simulated positions follow its step settings.
 */
using System;
using System.Diagnostics;
using Robotic.RoboticCommand;
using Simulation.Base;
using Simulation.Base.Interfaces;
using Robotic;
using Robotic.BoardCommunication;

namespace Simulation.Robotic.Modules;

public class AxisDriverSimulation : SimulationDecoratorBase, IAxisDriver
{
    private readonly IAxisDriver _axisDriver;
    private readonly IRoboticCmdManager _cmdManager;
    /// <summary>
    /// Simulated position in microsteps; starts at 0, is reset to InitialPosMicroSteps by
    /// HomeSearch and GoHomePosition, and is set to the target at the end of each simulated move.
    /// </summary>
    private int _currentPosMicroSteps;
    /// <summary>
    /// Becomes true only after a simulated HomeSearch; until then AxisPositionOK reports false and
    /// HomeSensorActive reports true in simulated mode.
    /// </summary>
    private bool _positionOK;
    private float _axisSpeedUS = 206;
    /// <summary>
    /// Millimetres covered per one-second step of the simulated move loops, and also the divisor
    /// that turns a distance into that step count.
    /// </summary>
    private float _axisSpeedMM = 100;

    public AxisDriverSimulation(IAxisDriver axisDriver, IRoboticCmdManager cmdManager, ISimulationInvoker invoker) : base(invoker)
    {
        _axisDriver = axisDriver;
        _cmdManager = cmdManager;
    }

    public CommonDataEnumTypes.RoboticAxisID AxisID { get => _axisDriver.AxisID; set => _axisDriver.AxisID = value; }

    public ushort AxisFirmRef => _axisDriver.AxisFirmRef;

    public string AxisName { get => _axisDriver.AxisName; set => _axisDriver.AxisName = value; }

    public bool AbsMoveRetryOnStaticError { get => _axisDriver.AbsMoveRetryOnStaticError; set => _axisDriver.AbsMoveRetryOnStaticError = value; }

    public IBoardDriver BoardDriver { get => _axisDriver.BoardDriver; set => _axisDriver.BoardDriver = value; }

    public bool? AxisFreeWheel => _axisDriver.AxisFreeWheel;

    /// <summary>
    /// In simulated mode this reports the homed flag set by HomeSearch instead of asking the
    /// wrapped driver.
    /// </summary>
    public bool AxisPositionOK => IsParentModuleSimulated()
        ? _positionOK
        : _axisDriver.AxisPositionOK;

    public int InitialPosMicroSteps => _axisDriver.InitialPosMicroSteps;

    public ushort MicrostepsValue { get => _axisDriver.MicrostepsValue; set => _axisDriver.MicrostepsValue = value; }

    public uint UnitConversionFullStepValue { get => _axisDriver.UnitConversionFullStepValue; set => _axisDriver.UnitConversionFullStepValue = value; }

    public uint UnitConversionMMValue { get => _axisDriver.UnitConversionMMValue; set => _axisDriver.UnitConversionMMValue = value; }

    public CommonException.Data.ErrorCodes ErrorCodeBase { get => _axisDriver.ErrorCodeBase; set => _axisDriver.ErrorCodeBase = value; }

    public IModuleBase Module { get => _axisDriver.Module; set => _axisDriver.Module = value; }

    public int CmdDefaultTimeOut { get => _axisDriver.CmdDefaultTimeOut; set => _axisDriver.CmdDefaultTimeOut = value; }

    /// <summary>
    /// With no wrapped driver the getter returns a delegate that yields false, so every
    /// IsParentModuleSimulated() check in this class treats the module as not simulated; the setter
    /// still needs a wrapped driver.
    /// </summary>
    public Func<bool> IsParentModuleSimulated { get => _axisDriver != null ? _axisDriver.IsParentModuleSimulated : (static () => false); set => _axisDriver.IsParentModuleSimulated = value; }

    public void SetAxisFirmRef(CommonDataEnumTypes.RoboticAxisFirmRef value)
    {
        _axisDriver.SetAxisFirmRef(value);
    }

    public IRoboticCmd AbsoluteMove(int AbsPos, CommonDataEnumTypes.CallingMode Mode, bool throwException = false)
    {
        return _axisDriver.AbsoluteMove(AbsPos, Mode, throwException);
    }

    public IRoboticCmd AbsoluteMoveMm(float AbsPosMm, CommonDataEnumTypes.CallingMode Mode, bool throwException = false)
    {
        // In simulated mode the in-memory move always runs. Otherwise SimulateMethod receives the
        // real call, the same in-memory move under OUTPUT, and under ThrowException a
        // ManagedException whose code is the driver's ErrorCodeBase ORed with the
        // StaticPositioning index.
        return IsParentModuleSimulated()
            ? CustomAbsoluteMoveMmSimulation(AbsPosMm, Mode, throwException)
            : this.SimulateMethod(() => _axisDriver.AbsoluteMoveMm(AbsPosMm, Mode, throwException),
                (SimulationReference.OUTPUT, () => CustomAbsoluteMoveMmSimulation(AbsPosMm, Mode, throwException)),
                (SimulationReference.ThrowException, () => throw new CommonException.ManagedException(_axisDriver.ErrorCodeBase | (CommonException.Data.ErrorCodes)CommonException.Data.ErrorCodesAxisIndex.StaticPositioning, "Static error detected")));
    }

    public IRoboticCmd RelativeMove(int Pos, byte Direction, CommonDataEnumTypes.CallingMode Mode, bool throwException = false)
    {
        return _axisDriver.RelativeMove(Pos, Direction, Mode, throwException);
    }

    public IRoboticCmd RelativeMoveMm(float PosMm, byte Direction, CommonDataEnumTypes.CallingMode Mode, bool throwException = false)
    {
        // The simulated-module branch passes CallingMode.Blocking and ignores the caller's Mode;
        // only the SimulateMethod branch keeps Mode.
        return IsParentModuleSimulated()
            ? CustomRelativeMoveMmSimulation(PosMm, Direction, CommonDataEnumTypes.CallingMode.Blocking, throwException)
            : this.SimulateMethod(() => _axisDriver.RelativeMoveMm(PosMm, Direction, Mode, throwException),
                (SimulationReference.OUTPUT, () => CustomRelativeMoveMmSimulation(PosMm, Direction, Mode, throwException)),
                (SimulationReference.ThrowException, () => throw new CommonException.ManagedException(_axisDriver.ErrorCodeBase | (CommonException.Data.ErrorCodes)CommonException.Data.ErrorCodesAxisIndex.StaticPositioning, "Static error detected")));
    }

    public uint Convert_mmpsToInternHomeSearchSpdUnit(uint mmpsVal)
    {
        return _axisDriver.Convert_mmpsToInternHomeSearchSpdUnit(mmpsVal);
    }

    public ushort Convert_mmpsToInternMaxSpdUnit(uint mmpsVal)
    {
        return _axisDriver.Convert_mmpsToInternMaxSpdUnit(mmpsVal);
    }

    public ushort Convert_mmps2ToInternAccDecUnit(uint mmps2Val)
    {
        return _axisDriver.Convert_mmps2ToInternAccDecUnit(mmps2Val);
    }

    public uint Convert_mmpsToInternFullStepThresholdSpdUnit(uint mmpsVal)
    {
        return _axisDriver.Convert_mmpsToInternFullStepThresholdSpdUnit(mmpsVal);
    }

    public uint Convert_mmpsToInternIntersectSpdUnit(uint mmpsVal)
    {
        return _axisDriver.Convert_mmpsToInternIntersectSpdUnit(mmpsVal);
    }

    public int Convert_mmToFullStep(double mmVal)
    {
        return _axisDriver.Convert_mmToFullStep(mmVal);
    }

    public int Convert_mmToMicrostep(double mmVal)
    {
        return _axisDriver.Convert_mmToMicrostep(mmVal);
    }

    public float Convert_MicrostepToMm(int MicroStepVal)
    {
        return _axisDriver.Convert_MicrostepToMm(MicroStepVal);
    }

    public int Convert_EncoderStepToMotorMicrostep(int encoderStepVal)
    {
        return _axisDriver.Convert_EncoderStepToMotorMicrostep(encoderStepVal);
    }

    public (int posMicroStep, int posEncoderStep) GetPositionMicroStep()
    {
        return _axisDriver.GetPositionMicroStep();
    }

    public float GetPositionMm()
    {
        // The OUTPUT alternative reads the in-memory position in the same way as the
        // simulated-module branch.
        return IsParentModuleSimulated()
            ? CustomGetPositionMmSimulation()
            : this.SimulateMethod(() => _axisDriver.GetPositionMm(), (SimulationReference.OUTPUT, () => CustomGetPositionMmSimulation()));
    }

    public IRoboticCmd HomeSearch(CommonDataEnumTypes.CallingMode Mode)
    {
        // Simulated homing waits 500 ms inside the command, then marks the axis as homed and puts
        // the position back to the wrapped driver's initial position.
        return IsParentModuleSimulated()
            ? _cmdManager.RunCmd(() =>
            {
                System.Threading.Thread.Sleep(500);
                _positionOK = true;
                _currentPosMicroSteps = InitialPosMicroSteps;
            }, Mode, true)
            : _axisDriver.HomeSearch(Mode);
    }

    public IRoboticCmd GoHomePosition(CommonDataEnumTypes.CallingMode Mode)
    {
        // Resets the simulated position only; _positionOK keeps its value, so an axis that was
        // never homed still reports not OK.
        return IsParentModuleSimulated()
            ? _cmdManager.RunCmd(() => _currentPosMicroSteps = InitialPosMicroSteps, Mode, true)
            : _axisDriver.GoHomePosition(Mode);
    }

    public bool HomeSensorActive()
    {
        // The simulated sensor reads active at or below zero microsteps or before homing. In the
        // other branch the OUTPUT alternative reports active and the ThrowException alternative
        // reports inactive.
        return IsParentModuleSimulated()
            ? _currentPosMicroSteps <= 0 || !_positionOK
            : this.SimulateMethod(() => _axisDriver.HomeSensorActive(), (SimulationReference.OUTPUT, () => true), (SimulationReference.ThrowException, () => false));
    }

    public void WaitEndCmd(int TimeOut)
    {
        _axisDriver.WaitEndCmd(TimeOut);
    }

    public void SetDefaultAccDecSpeed()
    {
        _axisDriver.SetDefaultAccDecSpeed();
    }

    public void SetAccDecSpeedMPS(CommonDataEnumTypes.MovementSet status)
    {
        // Acceleration settings and driver initialisation are skipped entirely for simulated
        // modules, so the wrapped driver is not called for them.
        if (IsParentModuleSimulated())
        {
            return;
        }

        _axisDriver.SetAccDecSpeedMPS(status);
    }

    public bool IsMotorDriverBusy()
    {
        return _axisDriver.IsMotorDriverBusy();
    }

    public void CheckEncoderStaticError(int motorPositionMm, int positionEncoder, int originMotPos)
    {
        _axisDriver.CheckEncoderStaticError(motorPositionMm, positionEncoder, originMotPos);
    }

    public void FreeWheel(CommonDataEnumTypes.CallingMode Mode)
    {
        _axisDriver.FreeWheel(Mode);
    }

    public void SoftStopAndHold(CommonDataEnumTypes.CallingMode Mode)
    {
        _axisDriver.SoftStopAndHold(Mode);
    }

    public void LoadAxisParameters()
    {
        _axisDriver.LoadAxisParameters();
    }

    public void InitAxisDriver()
    {
        if (IsParentModuleSimulated())
        {
            return;
        }

        _axisDriver.InitAxisDriver();
    }

    /// <summary>
    /// Each trace line carries the class name, the method, the axis name and the caller's details,
    /// separated by commas.
    /// </summary>
    private void _traceInfoCallClassMethod(string MethodName, string additionalData)
        => Trace.TraceInformation("{0}, {1}, {2}, {3}", nameof(AxisDriverSimulation), MethodName, AxisName, additionalData);

    private IRoboticCmd CustomRelativeMoveMmSimulation(float PosMm, byte Direction, CommonDataEnumTypes.CallingMode Mode, bool throwException)
    {
        _traceInfoCallClassMethod(nameof(RelativeMoveMm), $"Amplitude={PosMm} mm, Direction= {Direction}, Mode={Mode}, throwException={throwException}");
        // Start position and step count are computed when the method is called, not when RunCmd
        // executes the command; the lambda captures these locals and changes them.
        float currentPosition = Convert_MicrostepToMm(_currentPosMicroSteps);
        int startPosMicroSteps = _currentPosMicroSteps;
        // Example: PosMm 250 gives 2.5, and the loop runs while the value is above zero (2.5, 1.5,
        // 0.5), so three one-second steps of 100 mm each. A zero or negative PosMm gives no steps.
        float timeToWait = PosMm / _axisSpeedMM;
        // Any nonzero Direction counts as travel in the positive direction; zero means negative
        // travel, both here and in the final position below.
        bool dir = Direction != 0;
        return _cmdManager.RunCmd(() =>
        {
            while (timeToWait > 0)
            {
                if (dir)
                {
                    currentPosition += _axisSpeedMM;
                }
                else
                {
                    currentPosition -= _axisSpeedMM;
                }

                _currentPosMicroSteps = Convert_mmToMicrostep(currentPosition);
                System.Threading.Thread.Sleep(1000);
                timeToWait--;

                // Stepping stops early once the wrapped driver reports it is not busy; the final
                // position below is applied either way.
                if (!IsMotorDriverBusy())
                {
                    break;
                }
            }

            // The final position is the starting position moved by the full distance, so the
            // net change equals PosMm.
            _currentPosMicroSteps = Direction == 0
                ? startPosMicroSteps - Convert_mmToMicrostep(PosMm)
                : startPosMicroSteps + Convert_mmToMicrostep(PosMm);
            CheckEncoderStaticError(700, 100, 0);
            IsMotorDriverBusy();
        }, Mode, throwException);
    }

    private IRoboticCmd CustomAbsoluteMoveMmSimulation(float AbsPosMm, CommonDataEnumTypes.CallingMode Mode, bool throwException)
    {
        _traceInfoCallClassMethod(nameof(AbsoluteMoveMm), $"AbsPos={AbsPosMm} mm, Mode={Mode}, throwException={throwException}");
        float currentPosition = Convert_MicrostepToMm(_currentPosMicroSteps);
        // Travel time comes from the unsigned distance to the target, and direction from which
        // side the target lies on. A target equal to the current position gives no steps, so only
        // the final assignment runs.
        float dist = Math.Abs(currentPosition - AbsPosMm);
        float timeToWait = dist / _axisSpeedMM;
        bool dir = AbsPosMm > currentPosition ? true : false;
        return _cmdManager.RunCmd(() =>
        {
            while (timeToWait > 0)
            {
                if (dir)
                {
                    currentPosition += _axisSpeedMM;
                }
                else
                {
                    currentPosition -= _axisSpeedMM;
                }

                _currentPosMicroSteps = Convert_mmToMicrostep(currentPosition);
                System.Threading.Thread.Sleep(1000);
                timeToWait--;

                if (!IsMotorDriverBusy())
                {
                    break;
                }
            }

            // Whatever the loop reached, the position ends at AbsPosMm converted to microsteps.
            _currentPosMicroSteps = Convert_mmToMicrostep(AbsPosMm);
            CheckEncoderStaticError(700, 100, 0);
        }, Mode, throwException);
    }

    private float CustomGetPositionMmSimulation()
    {
        // Conversion back to millimetres uses the wrapped driver, so the result follows its
        // current unit settings.
        float posMm = Convert_MicrostepToMm(_currentPosMicroSteps);
        _traceInfoCallClassMethod(nameof(GetPositionMm), $"Current position= {posMm} mm");
        return posMm;
    }
}
