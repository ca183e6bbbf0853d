/*
 * Wraps a real LED block and a camera module so each LED operation either reaches the hardware or
 * is replaced by a simulated result. Most members forward straight to the wrapped block, some
 * through RoboticManager.Execute. Temperature reads, camera triggers and current checks first ask
 * IsModuleInSimulationMode and run a local simulated path when it answers true. Otherwise they
 * hand SimulateMethod the real call plus alternatives keyed by SimulationReference. The regulation
 * flag set by SetLedsTemperatureRegulation or InitializeLedTemperature is kept locally so
 * simulated temperature reads can report it. The simulated camera trigger launches a pulser
 * executable from the instrument controller simulation folder.
 */
using CommonDataEnumTypes;
using Robotic;
using Robotic.Optical;
using Robotic.RoboticCommand;
using Robotic.BoardCommunication;
using Simulation.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using Simulation.Base.Helper;
using Simulation.Base.Interfaces;
using CommonException;
using CommonException.Data;
using CommonData.Managers.EnvironmentHelpers;
using System.IO;
using System.Diagnostics;

namespace Simulation.Robotic.Modules
{
    /// <summary>
    /// A null wrapped block is tolerated only by the constructor, ManagedExceptionOccured,
    /// IsParentModuleSimulated and IsModuleInSimulationMode; the other forwarding members
    /// dereference it directly.
    /// </summary>
    public class LedsBlockSimulation : SimulationDecoratorBase, ILedsBlock, ISubModule
    {
        #region Members

        /// <summary>
        /// Last regulation state requested through this wrapper; simulated temperature reads report
        /// it as their status instead of the block's own status.
        /// </summary>
        private bool _isRegulationActive;
        private readonly ILedsBlock _ledsBlock;
        private readonly ICameraModule _cameraModule;

        /// <summary>
        /// Resolved once per instance when the field initializer runs; it locates the pulser
        /// executable and the trigger file used by the simulated camera trigger.
        /// </summary>
        private readonly string _qx700ControllerSimulationFolder = EnvironmentManager.QX700InstrumentControllerSimulationFolder.FullName;
        /// <summary>
        /// Arguments of the latest CheckAndSaveCurrents call, stored before the real or simulated
        /// branch is chosen.
        /// </summary>
        private double _flashTime;
        private int _currentLed;
        private FlashLedsID? _selectedLed;
        #endregion

        #region IModuleBase implementation

        /// <summary>
        /// Event accessors subscribe directly on the wrapped block, so handlers are raised by that
        /// block and not by this wrapper.
        /// </summary>
        public event Action WarmupEnded
        {
            add => _ledsBlock.WarmupEnded += value;
            remove => _ledsBlock.WarmupEnded -= value;
        }
        public event Action<IManagedException> ManagedExceptionOccured
        {
            // With no wrapped block, subscriptions and removals are silently dropped.
            add { if (_ledsBlock != null) _ledsBlock.ManagedExceptionOccured += value; }
            remove { if (_ledsBlock != null) _ledsBlock.ManagedExceptionOccured -= value; }
        }
        public event Action<ErrorCodes?> LedTemperatureStatusChanged
        {
            add => _ledsBlock.LedTemperatureStatusChanged += value;
            remove => _ledsBlock.LedTemperatureStatusChanged -= value;
        }
        public event Action WhiteLedSwitchOff
        {
            add => _ledsBlock.WhiteLedSwitchOff += value;
            remove => _ledsBlock.WhiteLedSwitchOff -= value;
        }
        public IAxisDriver LedsAxisDriver => _ledsBlock.LedsAxisDriver;
        #endregion

        #region ISubModule implementation
        public IModuleBase Module
        {
            get => _ledsBlock.Module;
            set
            {
                _ledsBlock.Module = value;
            }
        }
        #endregion

        #region ILedsBlock implementation

        public IBoardDriver LedsBoardDriver
        {
            get => _ledsBlock.LedsBoardDriver;
            set
            {
                _ledsBlock.LedsBoardDriver = value;
            }
        }

        public bool WarmupDone { get => _ledsBlock.WarmupDone; set => _ledsBlock.WarmupDone = value; }
        public Dictionary<FlashLedsID, LedFeatures> LedsFeatures => _ledsBlock.LedsFeatures;
        public float BacklashCompensation => _ledsBlock.BacklashCompensation;
        public AutoAdjustLedsPositionsCommonParameters AutoAdjustLedsPositionsCommonParams => _ledsBlock.AutoAdjustLedsPositionsCommonParams;
        public AutoAdjustLedsCurrentsCommonParameters AutoAdjustLedsCurrentsCommonParams => _ledsBlock.AutoAdjustLedsCurrentsCommonParams;
        public Func<bool> IsParentModuleSimulated
        {
            get
            {
                // Falls back to a delegate that always reports not simulated when no block is
                // wrapped.
                if (_ledsBlock != null)
                    return _ledsBlock.IsParentModuleSimulated;
                return () => false;
            }
            set => _ledsBlock.IsParentModuleSimulated = value;
        }


        public LedsBlockSimulation(ILedsBlock ledsBlock, ICameraModule cameraModule, IRoboticCmdManager roboticCmdManager, ISimulationInvoker invoker)
            : base(invoker)
        {
            _ledsBlock = ledsBlock;
            _cameraModule = cameraModule;
            if (ledsBlock != null)
            {
                // Hands the axis driver this wrapper's simulation check as a delegate, so each
                // query by the driver re-evaluates it rather than reading a fixed value.
                _ledsBlock.LedsAxisDriver.IsParentModuleSimulated = IsModuleInSimulationMode;
            }
        }

        public void SetLedsTemperatureRegulation(bool regulationActive)
        {
            // Stored before forwarding so that simulated temperature reads take the regulation
            // status from this flag rather than from the block.
            _isRegulationActive = regulationActive;
            _ledsBlock.SetLedsTemperatureRegulation(regulationActive);
        }
        public (float Temperature, bool Status) GetLedsTemperatures()
        {
            // In simulation mode the temperature value still comes from the wrapped block, but the
            // status part is replaced by the local flag.
            if (IsModuleInSimulationMode())
                return GetLedsTemperatures_Simulation();

            // Otherwise the real read goes through RoboticManager.Execute, and the local simulated
            // read is registered as the Internal alternative.
            return SimulateMethod(
                    () => RoboticManager.Execute(() => _ledsBlock.GetLedsTemperatures()), (SimulationReference.Internal, () => GetLedsTemperatures_Simulation())
                );
        }
        public (float Min, float Max) GetLedsTemperaturesRange()
        {
            return _ledsBlock.GetLedsTemperaturesRange();
        }
        public Dictionary<FlashLedsID, LedFeatures> GetLedsFeatures() => _ledsBlock.GetLedsFeatures();
        public float GetCurrentPositionMm() => RoboticManager.Execute(() => _ledsBlock.GetCurrentPositionMm());
        public void InitializeLedTemperature()
        {
            // Initialising temperature implies regulation is on; the flag is set before the
            // hardware call, so it stays true even if that call fails.
            this._isRegulationActive = true;
            RoboticManager.Execute(() => _ledsBlock.InitializeLedTemperature());
        }
        public void InitializeLedAxis() => RoboticManager.Execute(() => _ledsBlock.InitializeLedAxis());
        public OpticalLedsHwIndexPositions LastMoveHwLedPos { get => _ledsBlock.LastMoveHwLedPos; set => _ledsBlock.LastMoveHwLedPos = value; }
        public bool IsLedTemperatureOutOfRange { get => _ledsBlock.IsLedTemperatureOutOfRange; set => _ledsBlock.IsLedTemperatureOutOfRange = value; }
        public IRoboticCmd MoveLedOnCamera(FlashLedsID LedID, CallingMode Mode, bool throwException = false) => RoboticManager.Execute(() => _ledsBlock.MoveLedOnCamera(LedID, Mode, throwException));
        public IRoboticCmd MoveLedOnPosition(FlashLedsID LedID, float AxisPosition, CallingMode Mode, bool throwException = false) => RoboticManager.Execute(() => _ledsBlock.MoveLedOnPosition(LedID, AxisPosition, Mode, throwException));

        /// <summary>
        /// flashTime, currentLed and LedID reach only the real hardware call; both simulated
        /// triggers ignore them.
        /// </summary>
        public void TrigSignalForCamera(double flashTime, int currentLed, FlashLedsID? LedID = null)
        {
            // Hardware Trig Call
            void TrigCameraLed()
            {
                // Internal alternative: capture through the camera module directly instead of
                // through the LED board's flash signal.
                _cameraModule.TriggerCapture();
            }

            // Software (that allows OCRA's full processing on camera trigger) call 
            void TrigSimulatedLed()
            {
                // We find pulser from QX700 controller simulaiton plugin
                string devicePath = Path.Combine(_qx700ControllerSimulationFolder, "IMX412 Pulser.exe");
                // We use trigger.txt file in instrument simulation folder
                string triggerPath = Path.Combine(_qx700ControllerSimulationFolder, "trigger.txt");
                string outputLightArg = "/VERYSILENT";

                //Core trigging
                if (File.Exists(devicePath))
                {
                    // Runs only when the pulser exists, so a missing file makes the trigger a
                    // no-op. WaitForExit(2000) blocks this call for at most two seconds, and
                    // disposal then releases the handle without killing the process.
                    using (Process process = new Process())
                    {
                        var processStartInfo = new ProcessStartInfo(devicePath, outputLightArg);
                        processStartInfo.Arguments = triggerPath;
                        processStartInfo.UseShellExecute = false;
                        processStartInfo.CreateNoWindow = true;
                        processStartInfo.RedirectStandardOutput = true;
                        process.StartInfo = processStartInfo;
                            process.Start();
                            process.WaitForExit(2000);
                    }
                }
            }
                
            // Launch triggers 
            if (IsModuleInSimulationMode())
            {
                // In simulation mode only the software pulser is used; neither the LED hardware
                // nor the camera module is touched.
                TrigSimulatedLed();
                return;
            }
            // The real path flashes the LED through the block; Internal captures from the camera
            // only, and Client runs the software pulser.
            SimulateMethod(
                () => { _ledsBlock.TrigSignalForCamera(flashTime, currentLed, LedID); },
                (SimulationReference.Internal, TrigCameraLed),
                (SimulationReference.Client, TrigSimulatedLed)
                );
        }

        public bool IsFlashPulseTerminated() => _ledsBlock.IsFlashPulseTerminated();
        public void WaitFlashPulseTerminated() => _ledsBlock.WaitFlashPulseTerminated();
        public void SetWhiteLed(bool ON) => RoboticManager.Execute(() => _ledsBlock.SetWhiteLed(ON));
        public void SaveCurrentLedPositionInParameters(FlashLedsID LedID) => _ledsBlock.SaveCurrentLedPositionInParameters(LedID);
        public float GetLedPositionParameter(FlashLedsID LedID) => _ledsBlock.GetLedPositionParameter(LedID);
        public int GetLedGainParameter(FlashLedsID LedID) => _ledsBlock.GetLedGainParameter(LedID);
        public double GetLedFlashTimeParameter(FlashLedsID LedID) => _ledsBlock.GetLedFlashTimeParameter(LedID);
        public void OverrideLedPositionParameterValue(float position, FlashLedsID LedID) => _ledsBlock.OverrideLedPositionParameterValue(position, LedID);
        public void SaveLEDCurrentInParameters(FlashLedsID LedID, int current) => _ledsBlock.SaveLEDCurrentInParameters(LedID, current);
        #endregion

        #region Private Methods

        /// <summary>
        /// Short-circuits to false when no block is wrapped, so LedsBlock_Simulation is not
        /// consulted in that case.
        /// </summary>
        bool IsModuleInSimulationMode() => _ledsBlock != null && LedsBlock_Simulation();
        /// <summary>
        /// Real mode yields false and Internal always yields true. Client answers true at random:
        /// Next(100) returns 0 to 99 and only 0 to 4 pass, about 5 calls in 100.
        /// </summary>
        public bool LedsBlock_Simulation()
            => SimulateMethod(() => false, (SimulationReference.Internal, () => true), (SimulationReference.Client, () => new Random().Next(100) < 5));
        public void LoadLedsBlockParameters() => _ledsBlock.LoadLedsBlockParameters();
        /// <summary>
        /// Records the arguments, then resolves like GetLedsTemperatures. Simulation mode and the
        /// Internal alternative both return false without touching the hardware, while Client
        /// returns true about 5 times in 100.
        /// </summary>
        public bool CheckAndSaveCurrents(double flashTime, int currentLed, FlashLedsID? selectedLed, DateTime dateTime)
        {
            _flashTime = flashTime;
            _currentLed = currentLed;
            _selectedLed = selectedLed;
            if (IsModuleInSimulationMode())
                return CheckAndSaveCurrents_Simulation();

            return SimulateMethod(
                () => _ledsBlock.CheckAndSaveCurrents(flashTime, currentLed, selectedLed, dateTime),
                (SimulationReference.Internal, () => CheckAndSaveCurrents_Simulation()),
                (SimulationReference.Client, () => new Random().Next(100) < 5)
            );
        }

        public void StartLedTemperatureMonitoring() => _ledsBlock.StartLedTemperatureMonitoring();
        public void StopLedTemperatureMonitoring() => _ledsBlock.StopLedTemperatureMonitoring();
        public void LoadParameters() => _ledsBlock.LoadParameters();
        public int GetWhiteLedGainParameter() => _ledsBlock.GetWhiteLedGainParameter();
        public double GetWhiteLedExposureParameter() => _ledsBlock.GetWhiteLedExposureParameter();

        /// <summary>
        /// Reads the temperature from the wrapped block directly, bypassing RoboticManager.Execute,
        /// and pairs it with the local regulation flag instead of the block's status.
        /// </summary>
        private (float temperatureC, bool isRegulationActive) GetLedsTemperatures_Simulation()
        {
            return new(_ledsBlock.GetLedsTemperatures().Temperature, _isRegulationActive);
        }

        private (float temperatureC, bool isRegulationActive) GetLedsTemperatures_Internal()
        {
            return RoboticManager.Execute(() => _ledsBlock.GetLedsTemperatures());
        }

        private (float temperatureC, bool isRegulationActive) GetLedsTemperatures_Client()
        {
            return GetLedsTemperatures_Simulation();
        }

        /// <summary>
        /// Stands in for the current check in simulation and always reports false.
        /// </summary>
        internal static bool CheckAndSaveCurrents_Simulation()
        {
            return false;
        }
        #endregion
    }
}
