/*
 * Drives the camera hardware through IFeaturesWrapper. Initialize opens and configures the device
 * and starts streaming, the trigger methods move the sensor between numbered modes, and image
 * reads pull a frame from the wrapper for the board driver to crop. IsCameraPresent on the shared
 * board driver acts as the open flag: set when a single camera is counted, cleared by CloseCamera.
 * LoadImageParameters must push the ROI into the board driver before frames are read for cropping
 * to take effect.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using CommonData.Data;
using Parameters.Interface;
using Robotic.Optical.Wrappers;
using static Robotic.Optical.Wrappers.CynoveType;

namespace Robotic.Optical
{
    public class FeaturesCamera : IFeaturesCamera
    {
        private readonly ICameraBoardDriver _cameraBoard;
        private readonly IFeaturesWrapper _featuresWrapper;
        private readonly IParametersManager _parametersManager;
        private CancellationTokenSource _cts;
        private Task _captureTask;
        private Task _trigSoftTask;
        /// <summary>
        /// 1920 × 1200 × 2 = 4,608,000 bytes of 16-bit pixels plus 15634, for 4,623,634 in all. The
        /// same 15634 is the offset GetNewCameraImage passes to GetImage, so exactly the pixel
        /// bytes after it are copied.
        /// </summary>
        private long _bufferSize = 1920 * 1200 * 2 + 15634;
        private ManualResetEvent _triggerCaptureReady = new ManualResetEvent(false);

        public FeaturesCamera(IParametersManager parametersManager, IFeaturesWrapper featuresWrapper, ICameraBoardDriver cameraBoard)
        {
            _cameraBoard = cameraBoard;
            _featuresWrapper = featuresWrapper;
            _parametersManager = parametersManager;
        }

        public event ImageCapturedHandler OnImageCaptured;

        public bool Initialize(SelectedCameraStruct selectedCameraStruct)
        {
            var isSucceed = false;
            GC.Collect();
            GC.WaitForPendingFinalizers();
            
            try
            {
                int nbconnectedCam = 0;
                _featuresWrapper.InitCamera(out nbconnectedCam);

                // Only a count of exactly one sets the flag. Any other count leaves it as it was,
                // so a flag already set by InfosCamera discovery still lets initialisation go on.
                if (nbconnectedCam == 1)
                {
                    _cameraBoard.IsCameraPresent = true;
                }

                if (_cameraBoard.IsCameraPresent)
                {
                    //nbconnectedCam has to be at 0 to select the camera
                    if (!_featuresWrapper.SelectCamera(0))
                        return false;

                    if (!_featuresWrapper.InitDisplayWindow(ref selectedCameraStruct))
                        return false;

                    // The stream is stopped before the resolution change.
                    // SwitchCameraInTriggerMode restarts it, and it is started once more below.
                    _featuresWrapper.StopVideoStream();

                    // Set Resolution 1200x1920 x16bpp (mode 1)
                    int mode = 1; // Sensor mode 1200x1920 x16bpp 
                    _featuresWrapper.SetResolution(mode);

                    SwitchCameraInTriggerMode();

                    // Start video stream
                    _featuresWrapper.StartVideoStream();
                    isSucceed = true;
                }
                else
                    isSucceed = false;
            }
            catch (Exception ex)
            {
                // Any exception reports failure, but IsCameraPresent may remain true, so a later
                // CloseCamera still tears down the wrapper.
                isSucceed = false;
            }

            return isSucceed;
        }

        /// <summary>
        /// Unlike SetCameraInTriggerMode, this first starts the stream. It then goes to sensor mode
        /// 0, waits 200 ms and selects mode 1.
        /// </summary>
        private void SwitchCameraInTriggerMode()
        {
            //camera mode forced to idle mode in the event of a hardware failure during use.
            _featuresWrapper.StartVideoStream();
            // Stop Sensor and go to idle state
            _featuresWrapper.SetSensorMode(0);
            Thread.Sleep(200);

            _featuresWrapper.SetSensorMode(1);
        }

        /// <summary>
        /// Same mode 0, pause, mode 1 sequence without touching the stream. CameraModule calls it
        /// only while connected.
        /// </summary>
        public void SetCameraInTriggerMode()
        {
            _featuresWrapper.SetSensorMode(0);
            Thread.Sleep(200);

            _featuresWrapper.SetSensorMode(1);
        }

        private void LaunchTrigger()
        {
            _featuresWrapper.SetSensorMode(2);                          // Set Sensor in one shot mode
        }

        /// <summary>
        /// Runs the trigger on a separate task but blocks until it finishes. A wrapper exception
        /// surfaces from Wait wrapped in an AggregateException.
        /// </summary>
        public void TriggerImage()
        {
            Trace.TraceInformation(nameof(FeaturesCamera) + ".TriggerImage - Top Trigger Soft");
            _trigSoftTask = new Task(LaunchTrigger);
            _trigSoftTask.Start();
            _trigSoftTask.Wait();
            _trigSoftTask.Dispose();
        }

        public void CloseCamera()
        {
            // Clears the presence flag at the end, so a second call does nothing until Initialize
            // sets it again.
            if (_cameraBoard.IsCameraPresent)
            {
                _featuresWrapper.StopVideoStream();
                //camera mode forced to idle mode in the event of a hardware failure during use.
                _featuresWrapper.SetSensorMode(0);
                _featuresWrapper.DestroyDisplayWindow();
                _featuresWrapper.Destroy();
                
                _cameraBoard.IsCameraPresent = false;
            }
        }

        /// <summary>
        /// Any missing ROI parameter throws here, and CameraModule.LoadParameters converts that
        /// into ErrorLoadingParameter.
        /// </summary>
        public void LoadImageParameters()
        {
            const string key = "Optical.Image.ROI";
            var x = _parametersManager.GetParameter(key + ".X").GetValue().GetInt32();
            var y = _parametersManager.GetParameter(key + ".Y").GetValue().GetInt32();
            var w = _parametersManager.GetParameter(key + ".Width").GetValue().GetInt32();
            var h = _parametersManager.GetParameter(key + ".Height").GetValue().GetInt32();

            _cameraBoard.SetROIParameters(x, y, w, h);
        }

        private RawImage<byte> GetNewCameraImage(Stopwatch captureWatcher)
        {
            // A null result means no frame yet, and the stopwatch keeps running.
            if (!_featuresWrapper.IsNewImageAvailable())
            { 
                Trace.TraceInformation($"{nameof(FeaturesCamera)}.GetNewCameraImage - No image received"); 
                return null;
            }

            // -1 marks an unknown duration when no stopwatch is given. Otherwise the stopwatch
            // stops when the frame is found, so the time covers up to its availability.
            int duration = -1;
            if (captureWatcher != null)
            {
                captureWatcher.Stop();
                duration = Convert.ToInt32(captureWatcher.ElapsedMilliseconds);
            }

            var buffer = new byte[_bufferSize];
            long bufferSize = 0;
            // Rotation and mirroring are set just before export so the saved frame is upright.
            // This is why the image is read below as 1200 wide by 1920 high.
            _featuresWrapper.SetMirrorAndRotation(270, true, false);
            _featuresWrapper.SaveImageToTIFF(null, buffer, ref bufferSize, true);

            // Copies 1200 × 1920 × 2 = 4,608,000 bytes from offset 15634, which ends exactly at
            // the end of the buffer. bufferSize from the wrapper is not consulted.
            return _cameraBoard.GetImage(buffer, 1200, 1920, 15634, duration);
        }

        public RawImage<byte> WaitForImage(Stopwatch captureDuration)
        {
            return GetNewCameraImage(captureDuration);
        }
    }
}
