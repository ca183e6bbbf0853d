/*
 * Exposes the optical module to remote clients: each public method forwards a request to the
 * module and converts its results into transfer objects, while handlers attached in the
 * constructor turn the module's events into client events carrying those objects. A shared
 * _cameraBusy flag stops video streaming or photo capture from starting while one is already
 * running; StopVideoStream, a reported module exception or the end of a capture clear it. Photo
 * capture runs on a background task, so its failures reach clients through ExceptionOccured
 * instead of being thrown to the caller. Camera exposure and gain limits are cached in one
 * instance that the parameter event overwrites and GetParameters returns.
 */
using CommunicationInterfaces;
using CommunicationPocos;
using CommonData;
using CommonData.Data;
using CommonData.EnumTypes;
using CommonException;
using CommonException.Data;
using CommonException.Extensions;
using GalvoTro.Communication.Grpc.Server;
using Robotic.ImageHelpers;
using Robotic.Optical;
using Robotic.RoboticCommand;

namespace Robotic.Communication
{
    public class ServerOptical : ServerModuleBase, IOpticalCommunication
    {
        private readonly IRoboticCmdManager _cmdManager;
        private readonly IOpticalModule _opticalModule;
        /// <summary>
        /// One instance for the object's whole life. Camera_ParameterChanged overwrites its fields
        /// in place, and both ParametersSetChanged and GetParameters hand out this same reference,
        /// so holders see later changes. Until the module first raises ParameterChanged it holds
        /// default values.
        /// </summary>
        private readonly CameraParametersPoco _cameraParametersPoco;
        private readonly IImageFileManager _imageFileManager;
        /// <summary>
        /// Set by a successful StartVideoStream or TakePhoto. Cleared by StopVideoStream, by a
        /// module exception or at the end of the capture task. While it is true, StartVideoStream
        /// and TakePhoto return without doing anything and without reporting it.
        /// </summary>
        private bool _cameraBusy;

        public event Action<ExceptionPoco> ExceptionOccured;
        public event Action<OpticalPoco> OnPropertyChanged;
        public event Action CameraInfoVersionLoaded;

        public ServerOptical
            (
            IOpticalModule opticalModule,
            IImageFileManager imageFileManager,
            IRoboticCmdManager cmdManager,
            IServerProxy serverProxy
            )
            : base(serverProxy)
        {
            _cmdManager = cmdManager;
            _opticalModule = opticalModule;
            _opticalModule.PropertyChanged += Optical_PropertyChanged;
            _opticalModule.NewImageAvailable += OnNewImageAvailable;
            _opticalModule.ParameterChanged += Camera_ParameterChanged;
            _opticalModule.ExceptionOccured += OnExceptionOccured;
            _opticalModule.NewValueAutoAdjustLedPosition += OnNewValueAutoAdjustLedPosition;
            _opticalModule.NewValueAutoAdjustLedCurrent += OnNewValueAutoAdjustLedCurrent;
            // CameraModule may be null at this point, so the version-loaded event is forwarded
            // only when a camera module exists at construction.
            if (_opticalModule.CameraModule != null)
            {
                _opticalModule.CameraModule.CameraInfoVersionLoaded += OnCameraInfoVersionLoaded;
            }
            _cameraParametersPoco = new CameraParametersPoco();
            _imageFileManager = imageFileManager;
        }

        private void OnCameraInfoVersionLoaded()
        {
            CameraInfoVersionLoaded?.Invoke();
        }

        private void OnNewImageAvailable(RawImage<byte> obj)
        {
            // With the null-conditional call, the ImagePoco is only built when a client is
            // subscribed.
            NewImageAvailable?.Invoke(new ImagePoco(obj));
        }

        /// <summary>
        /// Detaches the property, image, parameter and exception handlers from the module.
        /// </summary>
        ~ServerOptical()
        {
            _opticalModule.PropertyChanged -= Optical_PropertyChanged;
            _opticalModule.NewImageAvailable -= OnNewImageAvailable;
            _opticalModule.ParameterChanged -= Camera_ParameterChanged;
            _opticalModule.ExceptionOccured -= OnExceptionOccured;
        }

        #region Events

        public event Action<ImagePoco> NewImageAvailable;
        #endregion

        #region Events

        /// <summary>
        /// Copies the module's exposure and gain values and limits into the cached poco, then
        /// raises ParametersSetChanged with that same shared instance.
        /// </summary>
        private void Camera_ParameterChanged(ParametersSet cp)
        {
            _cameraParametersPoco.Exposure = cp.ExposureTime;
            _cameraParametersPoco.ExposureMin = cp.ExposureTimeMin;
            _cameraParametersPoco.ExposureMax = cp.ExposureTimeMax;
            _cameraParametersPoco.Gain = cp.Gain;
            _cameraParametersPoco.GainMin = cp.GainMin;
            _cameraParametersPoco.GainMax = cp.GainMax;

            ParametersSetChanged?.Invoke(_cameraParametersPoco);
        }

        /// <summary>
        /// A full snapshot of status and camera connection is sent whichever property changed; the
        /// event argument is not read.
        /// </summary>
        private void Optical_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            OpticalPoco opticalPoco = new OpticalPoco
            {
                Status = _opticalModule.Status,
                IsCameraConnected = _opticalModule.CameraModule.IsCameraConnected,
            };
            //Send event To client
            PropertyChanged(opticalPoco);
        }
        public event Action<CameraParametersPoco> ParametersSetChanged;
        public event Action<AutoAdjustLedPositionPoco> NewValueAutoAdjustLedPosition;
        public event Action<AutoAdjustLedCurrentPoco> NewValueAutoAdjustLedCurrent;
        #endregion

        #region Functions
        /// <summary>
        /// Queries the camera versions once and builds one row per component: driver, firmware,
        /// FPGA and the two USB APIs. Each row pairs the expected version with the current one so a
        /// client can compare them. The serial number comes from the current versions.
        /// </summary>
        public OpticalPoco GetProperties()
        {
            var versions = _opticalModule.CameraModule.GetCameraVersions();
            return new OpticalPoco
            {
                Status = _opticalModule.Status,
                IsCameraConnected = _opticalModule.CameraModule.IsCameraConnected,
                CameraInfos = new List<CameraBoardPropertiesPoco>
                {
                    new CameraBoardPropertiesPoco{ InfoID = CameraInfosID.Driver, Name = "Driver", ExpectedVersion = versions.ExpectedVersions.Driver_Version, Version = versions.CurrentVersions.Driver_Version },
                    new CameraBoardPropertiesPoco{ InfoID = CameraInfosID.Firmware, Name = "Firmware", ExpectedVersion = versions.ExpectedVersions.FirmwareVersion, Version = versions.CurrentVersions.FirmwareVersion },
                    new CameraBoardPropertiesPoco{ InfoID = CameraInfosID.FPGA, Name = "FPGA", ExpectedVersion = versions.ExpectedVersions.FPGA_Version, Version = versions.CurrentVersions.FPGA_Version },
                    new CameraBoardPropertiesPoco{ InfoID = CameraInfosID.USBCam, Name = "USB Cam (API)", ExpectedVersion = versions.ExpectedVersions.Dll_UsbCam_Version, Version = versions.CurrentVersions.Dll_UsbCam_Version },
                    new CameraBoardPropertiesPoco{ InfoID = CameraInfosID.USBDisplay, Name = "USB Display (API)", ExpectedVersion = versions.ExpectedVersions.Dll_UsbDisplay_Version, Version = versions.CurrentVersions.Dll_UsbDisplay_Version },
                },
                CameraSerialNumber = versions.CurrentVersions.SerialNumber
            };
        }

        public void PropertyChanged(OpticalPoco opticalPoco)
        {
            OnPropertyChanged?.Invoke(opticalPoco);
        }

        /// <summary>
        /// Clearing _cameraBusy after the exception is forwarded lets a new stream or photo start
        /// once the module has reported a failure.
        /// </summary>
        private void OnExceptionOccured(ExceptionPoco exception)
        {
            ExceptionOccured?.Invoke(exception);
            _cameraBusy = false;
        }
        /// <summary>
        /// The stream is stopped before the module is initialized again.
        /// </summary>
        public void OpticalModuleInitialize()
        {
            _opticalModule.StopVideoStream();
            _opticalModule.Initialize();
        }

        public void StopVideoStream()
        {
            _opticalModule.StopVideoStream();
            _cameraBusy = false;
        }
        public void StartVideoStream(int currentInLed, int selectedLed)
        {
            // Check if the camera is not busy and if the optical module has a specific state.
            if (_cameraBusy)
            {
                // Busy means a stream or capture is already running; the call is dropped silently,
                // not queued or reported.
                return;
            }
            // The readiness check comes after the busy check, so a busy camera returns without an
            // exception even when the module is not ready.
            if (_opticalModule.IsReady == false)
            {
                var allocatedException = new ManagedException(ErrorCodes.NotAuthorizedStatus, "Not authorized status");
                throw allocatedException;
            }
            // The flag is set before the stream starts and is cleared only by StopVideoStream or a
            // module exception.
            _cameraBusy = true;
            _opticalModule.StartVideoStream(currentInLed, ConvertIntToFlashLed(selectedLed));
        }
        /// <summary>
        /// Maps the client's LED index to the enum, with -1 meaning no LED. -1 gives null (the
        /// default of a nullable enum), while 2 gives (FlashLedsID)2. Any other value is cast
        /// without a range check.
        /// </summary>
        private static CommonDataEnumTypes.FlashLedsID? ConvertIntToFlashLed(int selectedLed)
        {
            if (selectedLed != -1)
            {
                return (CommonDataEnumTypes.FlashLedsID)selectedLed;
            }
            return default;
        }
        public void TakePhoto(int currentInLed, int selectedLed)
        {
            // Check if the camera is not busy and if the optical module has a specific state.
            if (_cameraBusy)
            {
                return;
            }
            if (_opticalModule.IsReady == false)
            {
                var allocatedException = new ManagedException(ErrorCodes.NotAuthorizedStatus, "Not authorized status");
                throw allocatedException;
            }
            _cameraBusy = true;
            // The capture runs on a thread-pool task, so TakePhoto returns as soon as the task is
            // started.
            Task.Run(() =>
            {
                try
                {
                    // Preparation, capture and the cleanup in finally run in that order on the
                    // task.
                    _opticalModule.PrepareCameraForCapture(ImageCapturedType.Standard);
                    _opticalModule.CaptureImage(currentInLed, ConvertIntToFlashLed(selectedLed));
                }
                catch (Exception e)
                {
                    // Rethrowing makes the task fault, and that is what triggers the OnlyOnFaulted
                    // continuation below.
                    throw e;
                }
                finally
                {
                    // The finally block runs on success and on failure alike, so the camera
                    // capture is ended and the flag cleared before the continuation reports any
                    // error.
                    _opticalModule.EndCameraCapture();
                    _cameraBusy = false;
                }
            }).ContinueWith(t =>
            {
                // Runs only when the task faulted. No caller waits on this task, so the failure is
                // turned into an ExceptionOccured event.
                ManagedException(t);
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Builds a client-facing ExceptionPoco from a faulted task. GetBaseException on the task's
        /// AggregateException unwraps a single root cause. When there are several, it returns the
        /// AggregateException itself, and the first branch then lists each inner exception.
        /// </summary>
        private void ManagedException(Task task)
        {
            var ex = task.Exception?.GetBaseException();
            if (ex != null)
            {
                var errorMessage = string.Empty;
                var stackMessage = string.Empty;

                if (ex is AggregateException ae)
                {
                    foreach (Exception e in ae.InnerExceptions)
                    {
                        // Each line holds the error code in hexadecimal, then the message; for
                        // example, a code of 26 prints as 1A.
                        errorMessage += $"{e.GetManagedExceptionErrorCode():X} - {e.Message}{Environment.NewLine}";
                        stackMessage += e.StackTrace + Environment.NewLine;

                    }
                }
                else
                {
                    errorMessage += $"{ex.GetManagedExceptionErrorCode():X} - {ex.Message}{Environment.NewLine}";
                    // Assigned, not appended; because stackMessage starts empty, the result is the
                    // same.
                    stackMessage = ex.StackTrace + Environment.NewLine;
                }
                var allocatedExceptionPoco = new ExceptionPoco
                {
                    Title = "Error",
                    Message = errorMessage,
                    StackTrace = stackMessage
                };
                ExceptionOccured?.Invoke(allocatedExceptionPoco);
            }
        }


        /// <summary>
        /// An unknown id yields a NoStatus answer that echoes the requested id; no error is raised.
        /// A known command goes to the module's WaitEndCmd with -1 as its second argument. The
        /// returned command's id, status, message and error code are copied back, and ErrorMessage
        /// is null when the command carries no exception.
        /// </summary>
        public RoboticCmdPoco CheckOpticalCmdStatus(RoboticCmdPoco cmdPoco)
        {
            var cmd = _cmdManager.GetCmdById(cmdPoco.IdCmd);
            if (cmd == null)
            {
                return new RoboticCmdPoco
                {
                    IdCmd = cmdPoco.IdCmd,
                    StatusCmd = CommonDataEnumTypes.RoboticStatusCmd.NoStatus
                };
            }
            var cmdAnswer = _opticalModule.WaitEndCmd(cmd, -1);

            return new RoboticCmdPoco
            {
                IdCmd = cmdAnswer.Id,
                StatusCmd = cmdAnswer.StatusCmd,
                ErrorMessage = cmdAnswer.Exception?.Message,
                ErrorCode = cmdAnswer.Exception.GetManagedExceptionErrorCode()
            };
        }

        /// <summary>
        /// Maps the client's field names onto the module's ParametersSet and stores it. The cached
        /// poco is not touched here, so GetParameters shows the new values only after the module
        /// raises ParameterChanged.
        /// </summary>
        public void SendParameters(CameraParametersPoco param)
        {
            var cp = new ParametersSet
            {
                ExposureTime = param.Exposure,
                ExposureTimeMax = param.ExposureMax,
                ExposureTimeMin = param.ExposureMin,
                Gain = param.Gain,
                GainMin = param.GainMin,
                GainMax = param.GainMax
            };
            _opticalModule.StoreCameraParameters(cp);
        }


        /// <summary>
        /// Returns the shared cached instance, not a copy.
        /// </summary>
        public CameraParametersPoco GetParameters()
        {
            return _cameraParametersPoco;
        }

        /// <summary>
        /// Returns the command's state as the module hands it back. Its IdCmd can later be passed
        /// to CheckOpticalCmdStatus to get the final outcome.
        /// </summary>
        public RoboticCmdPoco LaunchAutoAdjustLedPosition(CommonDataEnumTypes.FlashLedsID led)
        {
            var cmd = _opticalModule.AutoAdjustLedPosition(led);
            return new RoboticCmdPoco
            {
                IdCmd = cmd.Id,
                StatusCmd = cmd.StatusCmd,
                ErrorMessage = cmd.Exception?.Message,
                ErrorCode = cmd.Exception.GetManagedExceptionErrorCode()
            };
        }
        public float? GetAutoAdjustedLedPosition(CommonDataEnumTypes.FlashLedsID led)
        {
            return _opticalModule.GetAutoAdjustedLedPosition(led);
        }
        public void StopAutoAdjustLedPositionSequence()
        {
            _opticalModule.StopAutoAdjustLedPositionSequence();
        }
        /// <summary>
        /// Packs one progress report from the module into a single poco for clients: the current
        /// step out of the step count, with position and power.
        /// </summary>
        private void OnNewValueAutoAdjustLedPosition(CommonDataEnumTypes.FlashLedsID ledId, float positionMm, float powerMw, int currentStep, int stepCount)
        {
            AutoAdjustLedPositionPoco poco = new AutoAdjustLedPositionPoco
            {
                LedId = ledId,
                PositionMm = positionMm,
                PowerMw = powerMw,
                CurrentStep = currentStep,
                StepCount =  stepCount
            };
            NewValueAutoAdjustLedPosition?.Invoke(poco);
        }

        /// <summary>
        /// Uses the same answer mapping as LaunchAutoAdjustLedPosition, for the current adjustment.
        /// </summary>
        public RoboticCmdPoco LaunchAutoAdjustLedCurrent(CommonDataEnumTypes.FlashLedsID led)
        {
            var cmd = _opticalModule.AutoAdjustLedCurrent(led);
            return new RoboticCmdPoco
            {
                IdCmd = cmd.Id,
                StatusCmd = cmd.StatusCmd,
                ErrorMessage = cmd.Exception?.Message,
                ErrorCode = cmd.Exception.GetManagedExceptionErrorCode()
            };
        }
        public void StopAutoAdjustLedCurrentSequence()
        {
            _opticalModule.StopAutoAdjustLedCurrentSequence();
        }
        private void OnNewValueAutoAdjustLedCurrent(AutoAdjustLedCurrentPoco poco)
        {
            NewValueAutoAdjustLedCurrent?.Invoke(poco);
        }


        public void SaveRatioImage(float ratio)
        {
            _opticalModule.StoreRatioImageParameter(ratio);
        }

        public RatioImagePoco GetRatioImageParameter()
        {
            // The module returns the acceptance flag and writes the ratio through an out
            // parameter; both go into one poco.
            var accepted = _opticalModule.GetRatioImageParameter(out var ratio);
            return new RatioImagePoco
            {
                IsRatioAccepted = accepted,
                Ratio = ratio
            };
        }

        public RatioImagePoco GetCalculatedRatioInfo()
        {
            // Like GetRatioImageParameter, but the module also returns a captured image, which
            // travels in the same poco.
            var accepted = _opticalModule.GetCalculatedRatioInfo(out var ratio, out var image);
            return new RatioImagePoco
            {
                IsRatioAccepted = accepted,
                Ratio = ratio,
                CapturedImage = image
            };
        }

        public double GetLedPowerMeasure(CommonDataEnumTypes.FlashLedsID LedId)
        {
            return _opticalModule.LedPowerMeasure(LedId);
        }

        public void ExportOpticalParameters(StringPoco filename)
        {
            _opticalModule.ExportOpticalParameters(filename.myString);
        }

        public void ImportOpticalParameters(StringPoco filename)
        {
            _opticalModule.ImportOpticalParameters(filename.myString);
        }
    }


    #endregion
}
