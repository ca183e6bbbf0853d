/*
 * Keeps a cached ParametersSet for camera exposure and gain in step with the camera through
 * ISettingsWrapper, taking defaults and min/max ranges from IParametersManager. LoadParameters
 * must run before SetDefaultCameraParameters or GetRangeParameters, since both use the range set
 * it builds. Exposure and gain writes are retried and throw ManagedException if every attempt
 * fails. After writes, HasParameterChanged raises ParameterChanged when the cached set's
 * ParametersSetUpdated flag is set. Only GetParametersFromCamera takes the monitor lock; the write
 * paths change the same cached set without it.
 */
using CommonException.Data;
using Parameters.Interface;
using System;
using System.Diagnostics;
using Robotic.Optical.Wrappers;
using CommonException;
using CommonData;

namespace Robotic.Optical
{
    public class SettingsCamera : ISettingsCamera
    {
        /// <summary>
        /// Monitor object entered by Lock and exited by Unlock; only GetParametersFromCamera uses
        /// the pair.
        /// </summary>
        private readonly object _mutex = new();
        /// <summary>
        /// Total tries for each exposure or gain write before ManagedException is thrown.
        /// </summary>
        private readonly int _nbAttempts = 5;
        private readonly ISettingsWrapper _settingsWrapper;
        private readonly IParametersManager _parametersManager;
        /// <summary>
        /// Single cached instance, returned by GetParametersFromCamera and passed to
        /// ParameterChanged handlers, so every caller holds the same object that later reads and
        /// writes change.
        /// </summary>
        private ParametersSet? _parametersSet;
        private int _defaultGain = 0;
        private double _defaultExposure = 0.0;
        private RangeParametersSet? _rangeParametersSet;

        /// <summary>
        /// Register address and expected value used together by IsSensorDirectionRegistryOk.
        /// </summary>
        const int ADDRESS_SENSORDIRECTION = 0x216;
        const int VALUETOCHECK_SENSORDIRECTION = 0x0200;

        public event ParameterChangeHandler? ParameterChanged;

        public SettingsCamera(IParametersManager parametersManager, ISettingsWrapper settingsWrapper)
        {
            _parametersManager = parametersManager;
            _settingsWrapper = settingsWrapper;
            _parametersSet = new ParametersSet();
        }

        /// <summary>
        /// Read default and range parameters of exposure and gain and store them into SettingCamera
        /// </summary>
        public void LoadParameters()
        {
            _defaultGain = _parametersManager.GetParameter("Optical.Camera.DefaultGain").GetValue().GetInt32();
            _defaultExposure = _parametersManager.GetParameter("Optical.Camera.DefaultExposure").GetValue().GetInt32();
            //Exposure
            var maxExposure = _parametersManager.GetParameter("Optical.Camera.MaxExposure").GetValue().GetDouble();
            var minExposure = _parametersManager.GetParameter("Optical.Camera.MinExposure").GetValue().GetDouble();
            //Brightness
            var maxGain = _parametersManager.GetParameter("Optical.Camera.MaxGain").GetValue().GetInt32();
            var minGain = _parametersManager.GetParameter("Optical.Camera.MinGain").GetValue().GetInt32();
            // The constructor takes maximum before minimum for both exposure and gain.
            _rangeParametersSet = new RangeParametersSet(maxExposure, minExposure, maxGain, minGain);
        }

        /// <summary>
        ///     Get range parameters (min, max) from exposure and brightness
        /// </summary>
        /// <returns>Object RangeParametersSet containsing exposure and brightness range values</returns>
        public RangeParametersSet GetRangeParameters()
        {
            // Null until LoadParameters has run.
            return _rangeParametersSet;
        }

        public void SetDefaultCameraParameters()
        {
            // Refreshes the cached exposure and gain from the camera before the defaults are sent;
            // the returned set is not used here.
            GetParametersFromCamera();
            // Dereferences _rangeParametersSet, so calling this before LoadParameters throws
            // NullReferenceException.
            var parametersSet = new ParametersSet
            {
                ExposureTime = _defaultExposure,
                Gain = _defaultGain,
                ExposureTimeMin = _rangeParametersSet.ExposureTimeMin,
                ExposureTimeMax = _rangeParametersSet.ExposureTimeMax,
                GainMin = _rangeParametersSet.GainMin,
                GainMax = _rangeParametersSet.GainMax
            };
            SendParametersToCamera(parametersSet);
        }

        /// <summary>
        ///     Get parameters (exposure, brightness) from camera and store them into SettingCamera
        /// </summary>
        public ParametersSet GetParametersFromCamera()
        {
            // try/finally so the monitor is released even if a wrapper read throws.
            try
            {
                Lock();
                UpdateExposure();
                UpdateGain();
                return _parametersSet;
            }
            finally
            {
                Unlock();
            }
        }

        /// <summary>
        ///     Send parameters to camera (exposure, brightness)
        /// </summary>
        /// <param name="newParametersSet">object containing parameters to be sent to camera</param>
        public void SendParametersToCamera(ParametersSet newParametersSet)
        {
            // Exposure is written first; if it fails after all attempts, gain and ranges are left
            // unchanged and no event is raised.
            SendExposureTime(newParametersSet.ExposureTime);
            SendGain(newParametersSet.Gain);
            // Min/max values are only copied into the cached set; nothing about ranges is sent to
            // the camera.
            SetRangeParameters(newParametersSet);
            HasParameterChanged();
        }

        /// <summary>
        ///     Method to set exposure time
        /// </summary>
        /// <param name="flashTime">exposure time to set</param>
        public void SetExposureTime(double flashTime)
        {
            SendExposureTime(flashTime);
            HasParameterChanged();
        }

        /// <summary>
        ///     Method to set brightness gain
        /// </summary>
        /// <param name="gain">brightness gain to set</param>
        public void SetGain(int gain)
        {
            SendGain(gain);
            HasParameterChanged();
        }

        /// <exception cref="ManagedException"/>
        public void SetCameraRegisters()
        {
            SetSensorDirectionRegistry();
        }

        /// <summary>
        /// Set sensor direction registry to orientate the direction of reading of pixels
        ///  In order to have pixel data as look by the user
        /// </summary>
        /// <exception cref="ManagedException"/>
        private void SetSensorDirectionRegistry()
        {
            // The register is written only when the first check fails.
            if (IsSensorDirectionRegistryOk())
                return;

            Trace.TraceWarning("SettingsCamera - SetCameraRegisters - Retry", $"Retry: 1, for register {ADDRESS_SENSORDIRECTION}");

            //Retry
            _settingsWrapper.SetRegister(ADDRESS_SENSORDIRECTION, 2);
            if (!IsSensorDirectionRegistryOk())
                throw new ManagedException(
                    ErrorCodes.CameraIncorrectRegisterValue,
                    "Camera internal settings failure");
        }

        public bool IsSensorDirectionRegistryOk()
        {
            return _settingsWrapper.IsRegisterOk(ADDRESS_SENSORDIRECTION, VALUETOCHECK_SENSORDIRECTION);
        }

        /// <summary>
        /// Check if a parameter has changed and fire an event
        /// </summary>
        private void HasParameterChanged()
        {
            // The flag is cleared before invoking, so each update raises at most one event, even
            // if a handler calls back into a setter.
            if (_parametersSet.ParametersSetUpdated)
            {
                _parametersSet.ParametersSetUpdated = false;
                ParameterChanged?.Invoke(_parametersSet);
            }
        }

        private void Lock()
        {
            System.Threading.Monitor.Enter(this._mutex);
        }

        private void Unlock()
        {
            System.Threading.Monitor.Exit(this._mutex);
        }

        private void UpdateExposure()
        {
            var exposure = 0.0;
            // The wrapper's return value is discarded; if it leaves the ref argument untouched,
            // the cache receives 0.0.
            _ = _settingsWrapper.GetExpoTime(ref exposure);
            _parametersSet.ExposureTime = exposure;
        }

        /// <exception cref="ManagedException"/>
        private void SendExposureTime(double newValue)
        {
            var isOk = false;
            // With five attempts, i runs 0 to 4: the first try logs nothing, each of the up to
            // four retries logs a warning, and the loop stops at the first success.
            for (int i = 0; i < _nbAttempts; i++)
            {
                if (i > 0)
                    Trace.TraceWarning($"{nameof(SettingsCamera)} - {nameof(SetExposureTime)} - Retry", $"Retry: {i}");

                isOk = _settingsWrapper.SetExpoTime(newValue);
                if (isOk)
                    break;
            }

            if (!isOk) Trace.TraceInformation($"{nameof(SettingsCamera)} - {nameof(SetExposureTime)} - Error after {_nbAttempts} attempts");
            if (!isOk) throw new ManagedException(
                            ErrorCodes.CameraCommunicationError,
                            "Communication error with camera");

            // The cache is updated only after a successful write, so a failed write leaves the
            // previous value in place.
            _parametersSet.ExposureTime = newValue;
        }

        private void UpdateGain()
        {
            int gain = 0;
            // As with exposure, a failed read that leaves the ref untouched stores 0 as the gain.
            _ = _settingsWrapper.GetGain(ref gain);
            _parametersSet.Gain = gain;
        }

        /// <exception cref="ManagedException"/>
        private void SendGain(int newValue)
        {
            var isOk = false;
            for (int i = 0; i < _nbAttempts; i++)
            {
                if (i > 0)
                    Trace.TraceWarning("SettingsCamera - SetGain - Retry", $"Retry: {i}");
                isOk = _settingsWrapper.SetGain(newValue);
                if (isOk)
                    break;
            }

            if (!isOk) Trace.TraceInformation($"{nameof(SettingsCamera)} - {nameof(SetGain)} - Error after {_nbAttempts} attempts");
            if (!isOk) throw new ManagedException(
                            ErrorCodes.CameraCommunicationError,
                            "Communication error with camera");

            _parametersSet.Gain = newValue;
        }

        /// <summary>
        ///     Update min and max range of each parameters
        /// </summary>
        /// <param name="cp">contains min and max range of exposure and brightness</param>
        private void SetRangeParameters(ParametersSet cp)
        {
            // Only the range fields are copied; exposure and gain values were already set by
            // SendExposureTime and SendGain.
            _parametersSet.ExposureTimeMin = cp.ExposureTimeMin;
            _parametersSet.ExposureTimeMax = cp.ExposureTimeMax;
            _parametersSet.GainMin = cp.GainMin;
            _parametersSet.GainMax = cp.GainMax;
        }     
    }
}
