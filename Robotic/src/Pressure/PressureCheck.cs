/*
 * Checks the pressure tank, pump timing, thermocycler calibration and internal temperature against
 * limits, throwing ManagedException or raising an event. Each check first asks the board for fresh
 * values, then reads them back. _module is assigned only through the Module property, so it must
 * be set before the pressure and calibration checks. LoadParameters must run before
 * CheckInternalTemperature; otherwise both thresholds are 0 and any reading of zero or more counts
 * as excessive.
 */
using System;
using System.Diagnostics;
using CommonData.Data;
using CommonException;
using CommonException.Data;
using Parameters.Interface;
using System.Threading;
using Robotic.InputOutputSensors;
using Utility;
using CommonDataEnumTypes;

namespace Robotic.Pressure
{
    public class PressureCheck : IPressureCheck, ISubModule
    {
        private IPressure _module;
        private IParametersManager _parametersManager;
        private IInputOutputSensors _inputOutputSensors;
        /// <summary>
        /// Last reported status, where null means normal. Starting at null, a first normal reading
        /// raises nothing unless forced.
        /// </summary>
        private ErrorCodes? internalTemperatureLastErrorCode;
        private bool _forceInvokeInternalTemperatureStatusChange = false;

        public PressureCheck(IParametersManager parametersManager, IInputOutputSensors inputOutputSensors)
        {
            _parametersManager = parametersManager;
            _inputOutputSensors = inputOutputSensors;

        }

        public void LoadParameters()
        {
            try
            {
                InternalTemperatureWarning = _parametersManager.GetParameter("Temperature.InternalTemperatureWarning").GetValue().GetSingle();
                InternalTemperatureMax = _parametersManager.GetParameter("Temperature.InternalTemperatureMax").GetValue().GetSingle();
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.TraceError("Impossible to read pressure check parameter : " + e.Message);
                throw new ManagedException(ErrorCodes.ErrorLoadingParameter, "Impossible to load a parameter");
            }
        }
        public float InternalTemperatureWarning { get; set; }

        /// <summary>
        /// Defines the reject temperature.
        /// </summary>
        public float InternalTemperatureMax { get; set; }

        public IModuleBase Module
        {
            get => _module;
            // The cast throws InvalidCastException for a module that is not an IPressure.
            set => _module = (IPressure)value;
        }

        public event Action<ErrorCodes?> InternalTemperatureStatusChanged;

        public bool ForceInvokeInternalTemperatureStatusChange
        {
            get => _forceInvokeInternalTemperatureStatusChange;
            set => _forceInvokeInternalTemperatureStatusChange = value;
        }

        /// For SMU
        public Func<bool> IsParentModuleSimulated { get; set; } = () => false;

        /// <summary>
        /// Two phases share one stopwatch and one timeout. With 5000 ms and a first board reply at
        /// 1200 ms, the pressure wait gets about 3800 ms.
        /// </summary>
        public bool CheckAndWaitTankPressureToReach(float minPressureToReach, int timeOut_ms)
        {
            Stopwatch stopwatch = new();
            bool piReceived = false;

            stopwatch.Start();

            // Retries without delay, and board exceptions are swallowed until one request succeeds
            // or time runs out.
            while ((!piReceived) && (stopwatch.ElapsedMilliseconds < timeOut_ms))
            {
                try
                {
                    _module.GetPressuresInformationFromBoard();
                    piReceived = true;
                }
                catch
                {
                }
            }

            if (!piReceived)
            {
                Trace.TraceError("Pressure initialization. Pressure value reception error from board");
                return false;
            }

            // Passing false makes a low pressure return false instead of throwing. Each check asks
            // the board again, then waits 200 ms.
            while (!CheckTankPressureIsAboveThreshold(minPressureToReach, false))
            {
                // Checked only after a failed reading, so a reading that passes late still returns
                // true.
                if (stopwatch.ElapsedMilliseconds > timeOut_ms)
                {
                    // Integer division, so a timeout of 2500 ms is reported as 2s.
                    Trace.TraceError($"Pressure initialization. The minimum operating pressure is not reached after {timeOut_ms / 1000}s : mesured {(int)_module.ReadPressureTank()}mbar minimum expected {minPressureToReach}mbar ");
                    return false;
                }
                Thread.Sleep(200);
            }

            return true;
        }

        public bool CheckTankPressureIsAboveThreshold(float threshold, bool throwException = true)
        {
            _module.GetPressuresInformationFromBoard();
            // Equal to the threshold counts as enough.
            if (_module.ReadPressureTank() >= threshold)
                return true;

            if (throwException)
                throw new ManagedException(ErrorCodes.PressureThresholdReached, "Pressure level too low in the tank");

            return false;
        }

        public void CheckPumpOperationTime()
        {
            _module.GetPressuresInformationFromBoard();
            if (_module.ReadPumpOperationTimeout())
                throw new ManagedException(ErrorCodes.PumpOperationTimeout, "Pump operation time too long");
        }

        /// <summary>
        /// Compares the calibration expected from parameters with the values read from the board.
        /// The floats use CompareFloats, while DAC10V must match exactly. TC1 is checked first, so
        /// its error wins when both are off.
        /// </summary>
        public void CheckThermocyclersCalibrationMatchesParameters()
        {
            var calibThermo1 = _module.GetThermocyclerCalibrationFromParameters(ThermoID.TC1);
            var calibThermo2 = _module.GetThermocyclerCalibrationFromParameters(ThermoID.TC2);

            _module.GetThermocyclerCalibrationFromBoard(ThermoID.TC1);
            _module.GetThermocyclerCalibrationFromBoard(ThermoID.TC2);

            if (!calibThermo1.SlopeADC.CompareFloats(_module.ReadThermocyclerADCSlope(ThermoID.TC1))
                || !calibThermo1.OffsetADC.CompareFloats(_module.ReadThermocyclerADCOffset(ThermoID.TC1))
                || calibThermo1.DAC10V != _module.ReadThermocyclerDAC10V(ThermoID.TC1))
                throw new ManagedException(ErrorCodes.TC1PressureValvesNotCalibrated, "Pressure valves not calibrated");

            if (!calibThermo2.SlopeADC.CompareFloats(_module.ReadThermocyclerADCSlope(ThermoID.TC2))
                || !calibThermo2.OffsetADC.CompareFloats(_module.ReadThermocyclerADCOffset(ThermoID.TC2))
                || calibThermo2.DAC10V != _module.ReadThermocyclerDAC10V(ThermoID.TC2))
                throw new ManagedException(ErrorCodes.TC2PressureValvesNotCalibrated, "Pressure valves not calibrated");
        }

        public void CheckInternalTemperature()
        {
            ErrorCodes? newTemperatureStatus = null;

            _inputOutputSensors.GetInOutTemperaturesFromBoard();
            var internalTemp = _inputOutputSensors.ReadInternalTemperature();
            // Max is tested before Warning. With Max 60 and Warning 50, 55 gives a warning, 60
            // gives excessive and 49.9 gives null.
            if (internalTemp >= InternalTemperatureMax)
            {
                newTemperatureStatus = ErrorCodes.InternalTemperatureExcessive;
            }
            else if (internalTemp >= InternalTemperatureWarning)
            {
                newTemperatureStatus = ErrorCodes.InternalTemperatureWarning;
            }

            // Raised only when the status changes, or once when forced. The force flag is cleared
            // before invoking, so a handler may set it again.
            if (newTemperatureStatus != internalTemperatureLastErrorCode || ForceInvokeInternalTemperatureStatusChange)
            {
                ForceInvokeInternalTemperatureStatusChange = false;
                InternalTemperatureStatusChanged?.Invoke(newTemperatureStatus);
            }

            // Stored even when no event was raised, so the next call compares against this
            // reading.
            internalTemperatureLastErrorCode = newTemperatureStatus;
        }
    }
}
