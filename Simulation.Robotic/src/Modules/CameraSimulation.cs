/*
 * Decorates an ICameraModule by forwarding every property, method and event accessor to the
 * wrapped camera. None of its members calls SimulateMethod, so camera behaviour in simulation
 * comes from the wrapped module itself. Event subscriptions are attached directly to the wrapped
 * camera, so handlers are raised by that module rather than by this wrapper, and removing a
 * handler here removes it there. ParameterChanged handlers are also recorded on a private event of
 * this class.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using CommonData.Data;
using Simulation.Base;
using Robotic.Optical;
using static Robotic.Optical.Wrappers.CynoveType;
using Simulation.Base.Interfaces;

namespace Simulation.Robotic.Modules
{
    public class CameraSimulation : SimulationDecoratorBase, ICameraModule
    {
        /// <summary>
        /// Wrapped camera module; it must be non-null for every member except the
        /// IsParentModuleSimulated getter.
        /// </summary>
        private readonly ICameraModule _camera;
        private Bitmap _capture;

        public ICameraBoardDriver CameraBoardDriver => _camera.CameraBoardDriver;

        public Func<bool> IsParentModuleSimulated
        {
            // With no wrapped camera, the getter returns a delegate that always reports false.
            get { return _camera != null ? _camera.IsParentModuleSimulated : () => false; }
            set { _camera.IsParentModuleSimulated = value; }
        }

        public CameraSimulation(ICameraModule camera, ISimulationInvoker invoker) : base(invoker)
        {
            _camera = camera;
        }

        ~CameraSimulation()
        {
        }

        #region CameraBoucleOptique interface members

        public bool IsCameraConnected
        {
            get => _camera.IsCameraConnected;
            set => _camera.IsCameraConnected = value;
        }

        public ParametersSet ParametersSetToSend => _camera.ParametersSetToSend;

        /// <summary>
        /// Handlers subscribe straight to the wrapped camera, so captured images reach them without
        /// passing through this class.
        /// </summary>
        public event Action<RawImage<byte>> ImageCaptured
        {
            add
            {
                _camera.ImageCaptured += value;
            }
            remove
            {
                _camera.ImageCaptured -= value;
            }
        }

        /// <summary>
        /// Each subscription goes to two places, the wrapped camera and ParameterChangedSimulation,
        /// and removal undoes both, so the two handler lists stay in step.
        /// </summary>
        public event ParameterChangeHandler ParameterChanged
        {
            add
            {
                _camera.ParameterChanged += value;
                ParameterChangedSimulation += value;
            }
            remove
            {
                _camera.ParameterChanged -= value;
                ParameterChangedSimulation -= value;
            }
        }

        /// <summary>
        /// Holds the same handlers as the wrapped camera's ParameterChanged; only this class can
        /// raise it.
        /// </summary>
        private event ParameterChangeHandler ParameterChangedSimulation;

        public void Initialize()
        {
            _camera.Initialize();
        }

        public void Destroy()
        {
            _camera.Destroy();
        }

        public void StartProcessCamera()
        {
            _camera.StartProcessCamera();
        }

        public void SetCameraInTriggerMode()
        {
            _camera.SetCameraInTriggerMode();
        }

        public void EndProcessCamera()
        {
            _camera.EndProcessCamera();
        }

        public void TriggerCapture()
        {
            _camera.TriggerCapture();
        }

        public ParametersSet GetCameraParameters()
        {
            return _camera.GetCameraParameters();
        }

        public void StoreCameraParameters(ParametersSet param)
        {
            _camera.StoreCameraParameters(param);
        }

        public void SetExposureTime(double exposure)
        {
            _camera.SetExposureTime(exposure);
        }

        public void SetGain(int? gain)
        {
            _camera.SetGain(gain);
        }

        public SelectedCameraStruct GetCameraDevice()
        {
            return _camera.GetCameraDevice();
        }

        public void LoadParameters()
        {
            _camera.LoadParameters();
        }

        public RawImage<byte> WaitForImage(Stopwatch captureDuration)
        {
            return _camera.WaitForImage(captureDuration);
        }

        public (CameraVersions, CameraVersions) GetCameraVersions()
        {
            return _camera.GetCameraVersions();
        }

        public event Action CameraInfoVersionLoaded
        {
            add
            {
                _camera.CameraInfoVersionLoaded += value;
            }
            remove
            {
                _camera.CameraInfoVersionLoaded -= value;
            }
        }

        public (double, double) GetRangeExposure()
        {
            return _camera.GetRangeExposure();
        }

        public bool IsSensorDirectionRegistryOk()
        {
            return _camera.IsSensorDirectionRegistryOk();
        }

        public void SetCameraRegisters()
        {
            _camera.SetCameraRegisters();
        }

        #endregion

    }
}
