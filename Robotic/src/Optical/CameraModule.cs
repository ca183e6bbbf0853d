/*
 * Coordinates the camera through three collaborators. InfosCamera finds the device and reads its
 * versions, SettingsCamera handles exposure, gain and their ranges, and FeaturesCamera opens,
 * triggers and reads the camera. Initialize polls for a device on a worker task and records the
 * versions into instrument metadata. It then opens the camera once to apply default settings and
 * closes it again. Most public operations do nothing, or return null, while _isConnected is false.
 * Images and parameter changes from the collaborators are raised again as ImageCaptured and
 * ParameterChanged.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;
using System.Threading.Tasks;
using CommonData.Data;
using CommonData.Interfaces;
using CommonDataEnumTypes;
using CommonException;
using CommonException.Data;
using Parameters.Interface;
using Robotic.Optical.Wrappers;
using static Robotic.Optical.Wrappers.CynoveType;

namespace Robotic.Optical
{
    /// <summary>
    /// Defines the <see cref="CameraModule"/>.
    /// </summary>
    public class CameraModule : ICameraModule
    {
        #region Fields

        /// <summary>
        /// Public collaborators assigned in the constructor. The constructor subscribes to events
        /// on FeaturesCamera and SettingsCamera, and the finalizer unsubscribes from them.
        /// </summary>
        public IInfosCamera InfosCamera;
        public ISettingsCamera SettingsCamera;
        public IFeaturesCamera FeaturesCamera;

        /// <summary>
        /// Defines the _parametersManager.
        /// </summary>
        private IParametersManager _parametersManager;

        /// <summary>
        /// Defines the _cameraBoardDriver.
        /// </summary>
        private ICameraBoardDriver _cameraBoardDriver;

        /// <summary>
        /// Defines the _metaDataInstrument.
        /// </summary>
        private IMetaDataInstrument _metaDataInstrument;

        /// <summary>
        /// Defines the _autoResetEvent.
        /// </summary>
        private readonly AutoResetEvent _autoResetEvent;

        /// <summary>
        /// Defines the _bitmap.
        /// </summary>
        private Bitmap _bitmap;

        /// <summary>
        /// Defines the _isConnected.
        /// </summary>
        private bool _isConnected = false;

        /// <summary>
        /// Defines the _fileNameToSaveImage.
        /// </summary>
        private string _fileNameToSaveImage;

        /// <summary>
        /// Defines the _cameraDevice.
        /// </summary>
        private SelectedCameraStruct _cameraDevice;

        /// <summary>
        /// Defines the _cameraGain.
        /// </summary>
        private int _cameraGain;

        /// <summary>
        /// Defines the _rangeCameraParameters.
        /// </summary>
        private RangeParametersSet _rangeCameraParameters;

        /// <summary>
        /// Defines the _connectionCameraTimeout
        /// </summary>
        private int _connectionCameraTimeout = 20000;

        /// <summary>
        /// Exposes the same driver that was passed to the constructor.
        /// </summary>
        public ICameraBoardDriver CameraBoardDriver => _cameraBoardDriver;

        #endregion Fields

        #region Events

        /// <summary>
        /// Defines the ParameterChanged.
        /// </summary>
        public event ParameterChangeHandler ParameterChanged;

        /// <summary>
        /// Defines the ImageCaptured.
        /// </summary>
        public event Action<RawImage<byte>> ImageCaptured;

        /// <summary>
        /// Raised from the finally block of Initialize's discovery stage. It fires after a found
        /// device, a timeout or an exception alike.
        /// </summary>
        public event Action CameraInfoVersionLoaded;

        #endregion Events

        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether IsCameraConnected.
        /// </summary>
        public bool IsCameraConnected
        {
            get
            {
                return _isConnected;
            }
            // An equal value is ignored. No event is raised in either case, so readers must poll
            // this flag.
            set
            {
                if (value == _isConnected)
                {
                    return;
                }

                _isConnected = value;
            }
        }

        public SelectedCameraStruct GetCameraDevice()
        {
            return _cameraDevice;
        }

        /// <summary>
        /// Gets the ParametersSetToSend.
        /// </summary>
        public ParametersSet ParametersSetToSend { get; private set; }

        #endregion Properties

        private readonly Object _key = new Object();

        /// <summary>
        /// Defines the _timeout.
        /// </summary>
        private int _timeout = 8000;

        /// <summary>
        /// Defines a value indicating whether for SMU board.
        /// </summary>
        public Func<bool> IsParentModuleSimulated { get; set; } = () => false;


        /// <summary>
        /// All collaborators are required. FeaturesCamera and SettingsCamera are dereferenced at
        /// once to attach handlers.
        /// </summary>
        public CameraModule(ICameraBoardDriver cameraBoard,
                            IMetaDataInstrument metaDataInstrument,
                            IParametersManager parametersManager,
                            ISettingsCamera settingsCamera,
                            IFeaturesCamera featuresCamera,
                            IInfosCamera infosCamera)
        {
            this._cameraBoardDriver = cameraBoard;
            this._parametersManager = parametersManager;
            this._metaDataInstrument = metaDataInstrument;
            this.InfosCamera = infosCamera;
            this.SettingsCamera = settingsCamera;
            this.FeaturesCamera = featuresCamera;

            // These handlers do not check the connection flag, so anything the collaborators raise
            // is forwarded even when disconnected.
            this.FeaturesCamera.OnImageCaptured += OnCameraCardImageCaptured;
            this.SettingsCamera.ParameterChanged += OnCameraParameterChanged;

            _autoResetEvent = new AutoResetEvent(false);
        }


        /// <summary>
        /// Detaches the handlers attached in the constructor. Each is guarded against a null
        /// collaborator.
        /// </summary>
        ~CameraModule()
        {
            if (this.FeaturesCamera != null)
                this.FeaturesCamera.OnImageCaptured -= OnCameraCardImageCaptured;

            if (this.SettingsCamera != null)
                this.SettingsCamera.ParameterChanged -= OnCameraParameterChanged;
        }

        /// <summary>
        /// Two stages, each with its own timeout. Discovery waits up to _connectionCameraTimeout,
        /// which is 20000 ms unless LoadParameters has replaced it. Card initialisation then waits
        /// up to 10000 ms.
        /// </summary>
        public void Initialize()
        {
            try
            {
                // Filled by GetInfosOnDevices only when a camera is seen. Otherwise its properties
                // stay null and are copied into metadata as null.
                var cameraVersions = new CameraVersions();
                var cancelToken = new CancellationTokenSource();
                var connectTask = Task.Run(() =>
                {
                    int nbCameras = 0;
                    int nbAttempts = 1;
                    try
                    {
                        // Retries every 2 s until a camera is counted or cancellation is
                        // requested. With the default 20000 ms timeout, that allows at most about
                        // ten attempts.
                        while (nbCameras == 0 && !cancelToken.IsCancellationRequested)
                        {
                            Trace.TraceInformation($"{nameof(CameraModule)} - Camera Connection nb attempts: {nbAttempts++}");
                            // Overwritten on every attempt, so the struct from the last attempt is
                            // the one InitCameraCard later uses.
                            _cameraDevice = InfosCamera.GetInfosOnDevices(out nbCameras, cameraVersions);
                            if (nbCameras == 0)
                            {
                                Thread.Sleep(2000);   
                            }  
                        }
                    }
                    catch (Exception)
                    {
                        // An exception ends polling, but the task still completes normally. The
                        // Wait below then returns true, metadata is written and the init stage
                        // still runs.
                        IsCameraConnected = false;
                        Trace.TraceError($"{nameof(CameraModule)} - Camera connection impossible");    
                    }

                    return;
                }, cancelToken.Token);

                // Wait returns false on timeout. Cancellation then stops the loop at its next
                // check, and the task gets 1000 ms more. Task.Dispose throws if the task has not
                // finished, which the catch absorbs. Either way Initialize returns without the
                // init stage.
                if (!connectTask.Wait(_connectionCameraTimeout))
                {
                    IsCameraConnected = false;
                    Trace.TraceError($"{nameof(CameraModule)} - Camera connection impossible");
                    try
                    {
                        cancelToken.Cancel();
                        connectTask?.Wait(1000);
                        connectTask?.Dispose();
                        return;
                    }
                    catch {
                        return;
                    }
                }

                //Save metadata informations when nomimal use
                _metaDataInstrument.CameraFirmware      = cameraVersions.FirmwareVersion;
                // Only reached when discovery finished inside the timeout.
                _metaDataInstrument.CameraFPGA          = cameraVersions.FPGA_Version;
                _metaDataInstrument.CameraDriver        = cameraVersions.Driver_Version;
                _metaDataInstrument.CameraAPI_UsbCam    = cameraVersions.Dll_UsbCam_Version;
                _metaDataInstrument.CameraAPI_UsbDisplay= cameraVersions.Dll_UsbDisplay_Version;
                _metaDataInstrument.CameraSerialNumber  = cameraVersions.SerialNumber;
            }
            finally
            {
                //This event can be used outside initialization command for display purposes
                CameraInfoVersionLoaded?.Invoke();
            }

            // Opens the card, applies default settings, then always closes it in finally. After
            // Initialize the camera is closed even on success, and StartProcessCamera reopens it.
            var cameraInitTask = Task.Run(() =>
            {
                    try
                    {
                        Trace.TraceInformation(nameof(CameraModule) + " - Camera Initialization");

                        // The flag records whether the open succeeded. An exception later in this
                        // block resets it to false.
                        IsCameraConnected = InitCameraCard();
                        if(!IsCameraConnected) {
                            Trace.TraceInformation($"{nameof(CameraModule)} - Camera not connected");
                            return;
                        }

                        // set default parameters camera
                        SettingsCamera.SetDefaultCameraParameters();

                        Trace.TraceInformation($"{nameof(CameraModule)} - InitCamera Succeed");
                    }
                    catch (Exception ex)
                    {
                        IsCameraConnected = false;
                        Trace.TraceError(nameof(CameraModule) + " - InitCamera : " + ex.Message);
                    }
                    finally
                    {
                        // Runs on every path. CloseCamera only acts when the board driver reports
                        // the camera present.
                        FeaturesCamera.CloseCamera();
                    }

                });

            // The task is not cancelled on timeout. A late finish can still set IsCameraConnected
            // afterwards.
            if (!cameraInitTask.Wait(10000)) //10s
            {
                IsCameraConnected = false;
                Trace.TraceError($"{nameof(CameraModule)} - Error during connection with camera");
            }
        }

        /// <summary>
        /// The Destroy.
        /// </summary>
        public void Destroy()
        {
            // Closes the camera on a worker task, waiting 2 s. The flag ends false on success, on
            // exception and on timeout.
            Task task = Task.Run(() =>
            {
                    try
                    {
                        Trace.TraceInformation(nameof(CameraModule) + " - Camera Destroy");
                        FeaturesCamera.CloseCamera();
                        IsCameraConnected = false;
                    }
                    catch (Exception ex)
                    {
                        IsCameraConnected = false;
                        Trace.TraceError(nameof(CameraModule) + " - CloseCamera : " + ex.Message);
                    }
                });

            if (!task.Wait(2000)) //2s
            {
                IsCameraConnected = false;
                Trace.TraceError($"{nameof(CameraModule)} - Error during deconnexion with camera");
            }
        }

        /// <summary>
        /// The TriggerCapture.
        /// </summary>
        public void TriggerCapture()
        {
            // Like the other operations below, this is a silent no-op while disconnected.
            if (!_isConnected)
            {
                return;
            }

            Trace.TraceInformation(nameof(CameraModule) + ".TriggerCapture - Trigger");
            FeaturesCamera.TriggerImage();
        }

        /// <summary>
        /// Forwards to FeaturesCamera, which idles the sensor, waits 200 ms and selects trigger
        /// mode.
        /// </summary>
        public void SetCameraInTriggerMode()
        {
            if (!_isConnected)
            {
                return;
            }

            Trace.TraceInformation(nameof(CameraModule) + ".SetCameraInTriggerMode");
            FeaturesCamera.SetCameraInTriggerMode();
        }

        /// <summary>
        /// The StartProcessCamera.
        /// </summary>
        public void StartProcessCamera()
        {
            // Reopens the card that Initialize closed. The open result is not checked here, so
            // IsCameraConnected keeps its earlier value.
            if (!_isConnected)
            {
                return;
            }

            Trace.TraceInformation(nameof(CameraModule) + ".StartProcessCamera - Steps before camera actions");
            InitCameraCard();
        }

        /// <summary>
        /// The EndProcessCamera.
        /// </summary>
        public void EndProcessCamera()
        {
            // Counterpart of StartProcessCamera: closes the card and leaves the connection flag
            // unchanged.
            if (!_isConnected)
            {
                return;
            }

            Trace.TraceInformation(nameof(CameraModule) + ".EndProcessCamera - Steps after camera actions");
            FeaturesCamera.CloseCamera();
        }

        /// <summary>
        /// Unlike the neighbouring operations, this forwards without checking the connection flag.
        /// </summary>
        public void SetCameraRegisters()
        {
            SettingsCamera.SetCameraRegisters();
        }

        /// <summary>
        /// The SetExposureTime.
        /// </summary>
        /// <param name="exposure">The exposure<see cref="double"/>.</param>
        public void SetExposureTime(double exposure)
        {
            if (!_isConnected)
            {
                return;
            }

            Trace.TraceInformation(nameof(CameraModule) + " - Set Exposure Time", $"value: '{exposure}'");
            SettingsCamera.SetExposureTime(exposure);
        }

        /// <summary>
        /// The SetGain.
        /// </summary>
        /// <param name="value">The value<see cref="Nullable{int}"/>.</param>
        public void SetGain(int? value = null)
        {
            if (!_isConnected)
            {
                return;
            }

            // A null argument falls back to the _cameraGain field.
            var gain = value ?? _cameraGain;
            Trace.TraceInformation(nameof(CameraModule) + " - Set Gain", $"value: '{gain}'");
            SettingsCamera.SetGain(gain);
        }

        /// <summary>
        /// Reads the range stored by LoadParameters, so LoadParameters must have run first.
        /// </summary>
        public (double MinExposure, double MaxExposure) GetRangeExposure() => (_rangeCameraParameters.ExposureTimeMin, _rangeCameraParameters.ExposureTimeMax);

        /// <summary>
        /// The GetCameraParameters.
        /// </summary>
        /// <returns>The <see cref="ParametersSet"/>.</returns>
        public ParametersSet GetCameraParameters()
        {
            // Returns null rather than throwing while disconnected.
            if (!_isConnected)
            {
                return null;
            }

            Trace.TraceInformation(nameof(CameraModule) + " - Get Camera Parameters");
            return SettingsCamera.GetParametersFromCamera();
        }

        /// <summary>
        /// Pairs the expected versions from parameters with the versions recorded into metadata by
        /// Initialize. The expected set has no serial number, so its SerialNumber is null.
        /// </summary>
        public (CameraVersions ExpectedVersions, CameraVersions CurrentVersions) GetCameraVersions()
        {
            var expected = GetExpectedCameraVersion();
            var found = new CameraVersions()
            {
                Driver_Version = _metaDataInstrument.CameraDriver,
                FPGA_Version = _metaDataInstrument.CameraFPGA,
                FirmwareVersion = _metaDataInstrument.CameraFirmware,
                Dll_UsbCam_Version = _metaDataInstrument.CameraAPI_UsbCam,
                Dll_UsbDisplay_Version = _metaDataInstrument.CameraAPI_UsbDisplay,
                SerialNumber = _metaDataInstrument.CameraSerialNumber
            };

            return (expected, found);
        }

        /// <summary>
        /// Builds strings shaped like the InfosCamera values. FPGA, firmware and both USB versions
        /// are left-padded with '0' to four characters. The integer versions are written in
        /// decimal, so a parameter value of 120 becomes "0120". An FPGA string "1A" becomes "001A",
        /// and the driver version is left unpadded.
        /// </summary>
        private CameraVersions GetExpectedCameraVersion()
        {
            try
            {
                return new CameraVersions()
                {
                    Driver_Version = _parametersManager.GetParameter(@"ElectronicBoard.Camera.ExpectedDriverVersion").GetValue().GetInt32().ToString(),
                    FPGA_Version = _parametersManager.GetParameter(@"ElectronicBoard.Camera.ExpectedFPGAVersion").GetValue().GetString().PadLeft(4,'0'),
                    FirmwareVersion = _parametersManager.GetParameter(@"ElectronicBoard.Camera.ExpectedFirmwareVersion").GetValue().GetInt32().ToString().PadLeft(4, '0'),
                    Dll_UsbCam_Version = _parametersManager.GetParameter(@"ElectronicBoard.Camera.ExpectedUSBCamVersion").GetValue().GetInt32().ToString().PadLeft(4, '0'),
                    Dll_UsbDisplay_Version = _parametersManager.GetParameter(@"ElectronicBoard.Camera.ExpectedUSBDisplayVersion").GetValue().GetInt32().ToString().PadLeft(4, '0')
                };
            }
            catch (Exception e)
            {
                // Any failure, including a missing parameter, becomes ErrorLoadingParameter. The
                // original message reaches only the trace.
                System.Diagnostics.Trace.TraceError("Error during loading camera parameter : " + e.Message);
                throw new ManagedException(ErrorCodes.ErrorLoadingParameter, "Impossible to load a parameter");
            }
        }

        /// <summary>
        /// The StoreCameraParameters.
        /// </summary>
        /// <param name="param">The param<see cref="ParametersSet"/>.</param>
        public void StoreCameraParameters(ParametersSet param)
        {
            // Also overwritten by every ParameterChanged from SettingsCamera, so the last writer
            // wins.
            ParametersSetToSend = param;
        }

        /// <summary>
        /// The OnCameraCardImageCaptured.
        /// </summary>
        /// <param name="image">The image<see cref="RawImage{byte}"/>.</param>
        private void OnCameraCardImageCaptured(RawImage<byte> image)
        {
            ImageCaptured?.Invoke(image);
        }


        /// <summary>
        /// Load parameters.
        /// </summary>
        public void LoadParameters()
        {
            try
            {
                // Runs first, so the new timeout is kept even if a later step throws.
                _connectionCameraTimeout = _parametersManager.GetParameter("Optical.Camera.TimeoutConnection").GetValue().GetInt32();

                SettingsCamera.LoadParameters();
                // Pushes the ROI into the board driver, which GetImage uses for cropping.
                FeaturesCamera.LoadImageParameters();

                // Needed by GetRangeExposure, which reads from it.
                _rangeCameraParameters = SettingsCamera.GetRangeParameters();
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.TraceError("Error during loading camera parameter : " + e.Message);
                throw new ManagedException(ErrorCodes.ErrorLoadingParameter, "Impossible to load a parameter");
            }
        }

        /// <summary>
        /// The WaitForImage.
        /// </summary>
        /// <param name="captureDuration">The captureDuration<see cref="Stopwatch"/>.</param>
        /// <returns>The <see cref="RawImage{byte}"/>.</returns>
        public RawImage<byte> WaitForImage(Stopwatch captureDuration)
        {
            // Returns null while disconnected. FeaturesCamera also returns null when no new image
            // is available.
            if (!_isConnected)
            {
                return null;
            }

            Trace.TraceInformation(nameof(CameraModule) + " - WaitForImage");

            return FeaturesCamera.WaitForImage(captureDuration);
        }

        /// <summary>
        /// Stores the new set before notifying, so handlers that read ParametersSetToSend see the
        /// new values.
        /// </summary>
        private void OnCameraParameterChanged(ParametersSet cp)
        {
            ParametersSetToSend = cp;
            ParameterChanged?.Invoke(cp);
        }

        /// <summary>
        /// Uses the device struct found during Initialize's discovery. If discovery never ran or
        /// found nothing, this is the default struct.
        /// </summary>
        private bool InitCameraCard()
        {
            return FeaturesCamera.Initialize(_cameraDevice);
        }

        public bool IsSensorDirectionRegistryOk()
        {
            return SettingsCamera.IsSensorDirectionRegistryOk();
        }
    }
}
