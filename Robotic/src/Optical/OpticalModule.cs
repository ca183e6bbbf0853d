/*
 * Drives an optical bench made of a camera, a block of flash LEDs on a moving axis and a power
 * meter. Photos go through TakePhoto, which sets exposure and gain while the chosen LED moves in
 * front of the camera. TrigAndWaitForImage then fires the flash and makes up to five attempts when
 * no image comes, the LED current is abnormal or the capture is too short. Exposure and gain are
 * cached under a lock from camera parameter events and used by CaptureImage and the video loop.
 * Flat-field coefficients are loaded per LED from TIFF files, and background tasks sweep LED
 * position and bisect LED current against a power-meter set point, reporting progress through
 * events and CSV files. A pixel-ratio measurement and checksum-verified JSON import and export of
 * adjustable optical parameters complete the module.
 */
using System.Diagnostics;
using System.Drawing;
using BitMiracle.LibTiff.Classic;
using Castle.Core.Internal;
using CommonData;
using CommonData.Data;
using CommonData.EnumTypes;
using CommonData.Interfaces;
using CommonData.Managers.EnvironmentHelpers;
using CommonException;
using CommonException.Data;
using CommonException.Extensions;
using CommunicationPocos;
using Parameters.Interface;
using Parameters.Manager;
using Robotic.ImageHelpers;
using Robotic.Optical;
using Robotic.Optical.PowerMeter;
using Robotic.RoboticCommand;
using static CommonData.Managers.EnvironmentHelpers.EnvironmentManager;
using CommonDataEnumTypes;
using static System.Math;
using static System.String;
using static System.Threading.Tasks.Task;
using Parameter = Parameters.Manager.Parameter;

namespace Robotic.Optical
{
    /// <summary>
    /// Builds on ModuleBase, which supplies ParametersManager, CommandManager, ChangeStatus and the
    /// base Initialize used below.
    /// </summary>
    public class OpticalModule : ModuleBase, IOpticalModule
    {
        private readonly ICameraModule _cameraModule;
        private readonly ILedsBlock _ledsBlock;
        private readonly IImageFileManager _imageFileManager;
        private readonly IImageProcessingManager _imageProcessingManager;
        private readonly IMetaDataInstrument _metaDataInstrument;
        private readonly IPowerMeter _powerMeter;
        private bool _isIlluminationFilesLoaded;
        /// <summary>
        /// Milliseconds CaptureDarkImage waits for the camera's ImageCaptured event before throwing
        /// NoImageReceived; 15000 is 15 s.
        /// </summary>
        private readonly int _timeout = 15000;
        // Every FlashLedsID value but NA: the LEDs themselves.
        private static readonly FlashLedsID[] _leds = Enum.GetValues<FlashLedsID>().Where(l => l != FlashLedsID.NA).ToArray();
        /// <summary>
        /// Default attempt count for TrigAndWaitForImage, the first attempt included, so at most
        /// four retries.
        /// </summary>
        private const int nbRetry = 5;

        /// <summary>
        /// Flat-field coefficient image per LED, filled only by LoadIlluminationFiles;
        /// GetIlluminationCorrectionMatrix returns null for any LED without an entry.
        /// </summary>
        private readonly Dictionary<FlashLedsID, RawImage<float>> _illuminationCorrections = new();

        /// <summary>
        /// Exposure and gain written under lock(this) by OnParameterChanged and
        /// StoreCameraParameters; Initialize and CaptureImage read them to set up and stamp images.
        /// </summary>
        private double _exposureStored;
        private int _gainStored;

        public event Action<ExceptionPoco> ExceptionOccured;

        /// <summary>
        /// State of the video stream: StartVideoStream creates both and StopVideoStream cancels the
        /// source and waits on the task, so only the latest loop is reachable.
        /// </summary>
        private CancellationTokenSource _cts;
        private Task _loopTask;

        /// <summary>
        /// Stored only for callers of CameraInUse; no capture path in this class reads or sets it.
        /// </summary>
        private bool _cameraInUse;
        /// <summary>
        /// Task and cancellation source of the running LED position sweep; AutoAdjustLedPosition
        /// replaces both on each call and the sweep checks the token after every flash.
        /// </summary>
        private Task _ledPositionTask;
        private CancellationTokenSource _cancelLedPositionTask;
        /// <summary>
        /// Same pair for the LED current bisection, replaced by each AutoAdjustLedCurrent call and
        /// checked after every flash.
        /// </summary>
        private Task _ledCurrentTask;
        private CancellationTokenSource _cancelLedCurrentTask;

        /// <summary>
        /// Name prefixes that select which adjustable parameters ExportOpticalParameters writes and
        /// ImportOpticalParameters accepts; a parameter matches if its name starts with any of
        /// them.
        /// </summary>
        private List<string> paramsListForImportExport = new List<string> {"Optical.LedsPositions.", "Optical.LedsBlock.Current.", "Optical.LedsAdjustment."};

        public ICameraModule CameraModule => _cameraModule;
        public ILedsBlock LedsBlock => _ledsBlock;

        public bool CameraInUse
        {
            get => _cameraInUse;
            set => _cameraInUse = value;
        }

        /// <summary>
        /// Raised by NotifyAllChamberImagesGenerated with job, chip, chamber, channel list, tile
        /// count and the MicroscopeLed scan option cast to int.
        /// </summary>
        public event Action<string, string, string, List<string>, int, int> ChamberImagesAvailable;

        
        #region Public

        /// <summary>
        /// Links the LEDs block and its axis driver back to this module, subscribes to camera
        /// parameter changes so exposure and gain stay cached, and seeds the best-position table
        /// with null for the seven LEDs.
        /// </summary>
        public OpticalModule(ICameraModule cameraModule, ILedsBlock ledsBlock, IParametersManager parametersManager,
            IRoboticCmdManager cmdManager, IImageFileManager imageFileManager, IImageProcessingManager imageProcessingManager,
            IMetaDataInstrument metaDataInstrument, IPowerMeter powerMeter) : base(parametersManager, cmdManager)
        {
            _cameraModule = cameraModule;
            _ledsBlock = ledsBlock;
            _imageFileManager = imageFileManager;
            _imageProcessingManager = imageProcessingManager;
            _powerMeter = powerMeter;

            _ledsBlock.Module = this;
            _ledsBlock.LedsAxisDriver.Module = this;

            // From construction on, every camera parameter change updates _exposureStored and
            // _gainStored through OnParameterChanged.
            _cameraModule.ParameterChanged += OnParameterChanged;
            _metaDataInstrument = metaDataInstrument;

            _isIlluminationFilesLoaded = false;
            _illuminationCorrections = new Dictionary<FlashLedsID, RawImage<float>>();
            // The dictionary must exist before InitializeBestLedPositions writes its keys into it.
            _bestLedPositions = new Dictionary<FlashLedsID, float?>();
            InitializeBestLedPositions();
        }

        public event ParameterChangeHandler ParameterChanged;

        public event Action<RawImage<byte>> NewImageAvailable;

        public event Action<FlashLedsID, float, float, int, int> NewValueAutoAdjustLedPosition;
        public event Action<AutoAdjustLedCurrentPoco> NewValueAutoAdjustLedCurrent;

        /// <summary>
        /// Copies exposure and gain under lock(this), the same lock StoreCameraParameters takes,
        /// then forwards the set to this module's own ParameterChanged subscribers outside the
        /// lock.
        /// </summary>
        private void OnParameterChanged(ParametersSet cp)
        {
            lock (this)
            {
                _exposureStored = cp.ExposureTime;
                _gainStored = cp.Gain;
            }

            ParameterChanged?.Invoke(cp);
        }

        public void LoadParameters()
        {
            _cameraModule.LoadParameters();
        }

        /// <summary>
        /// Puts the LEDs in a known state (temperature check, axis, white LED off), initializes the
        /// camera and fails with CameraNotConnected if it is absent, then takes one test image
        /// before reporting Initialized. Any exception is traced and rethrown, leaving the status
        /// unchanged.
        /// </summary>
        public override void Initialize()
        {
            RawImage<byte> debugImage = null;

            try
            {
                Trace.TraceInformation($"{nameof(OpticalModule)}.{nameof(Initialize)} - Start");
                base.Initialize();

                _ledsBlock.InitializeLedTemperature();
                _ledsBlock.IsLedTemperatureOutOfRange = false;
                _ledsBlock.InitializeLedAxis();
                _ledsBlock.SetWhiteLed(false);

                _cameraModule.Initialize();
                if (!_cameraModule.IsCameraConnected)
                {
                    throw new ManagedException(ErrorCodes.CameraNotConnected, "Camera not connected");
                }

                // EndProcessCamera sits in finally so the camera process is closed even when the
                // test capture throws after its last attempt.
                try
                {
                    _cameraModule.StartProcessCamera();
                    _cameraModule.SetCameraRegisters();
                    // With no LED selected the abnormal-current check in TrigAndWaitForImage is
                    // skipped, and a flash time of 0 lets the short-capture check pass for any
                    // non-negative duration.
                    debugImage = TrigAndWaitForImage(0, 0, null);
                    // The test image is stamped with the cached exposure truncated to int and the
                    // cached gain, not with the zero flash time used to trigger it.
                    debugImage.Exposure = (int)_exposureStored;
                    debugImage.Gain = _gainStored;
                }
                finally
                {
                    _cameraModule.EndProcessCamera();
                }

                // Reached only when every step above succeeded.
                ChangeStatus(false, ModuleStatus.Initialized);
                Trace.TraceInformation("OpticalModule.Initialize - End");
            }
            catch (Exception)
            {
                Trace.TraceInformation("OpticalModule.Initialize - End with error");
                throw;
            }

            // Saving runs outside the try, so a save error propagates after the status is already
            // Initialized and without the "End with error" trace.
            if (EnvironmentManager.DebugModeUsed() && debugImage != null)
            {
                _imageFileManager.SaveInitImage(debugImage, _metaDataInstrument);
            }
        }

        /// <summary>
        /// Returns true only when every LED gets a coefficient image from a file with matching
        /// serial number and channel. The dictionary is cleared first, so entries from an earlier
        /// call never survive, and any exception is traced and turned into false.
        /// </summary>
        public bool LoadIlluminationFiles(string directory, string instrumentSerialNumber)
        {
            Trace.TraceInformation("OpticalModule.LoadIlluminationFiles");
            try
            {
                _illuminationCorrections.Clear();
                if (!Directory.Exists(directory))
                {
                    Trace.TraceInformation("LoadIlluminationFiles - No flat field directory found");
                    return false;
                }

                // The wildcard keeps files whose names end in LED, one more character and .tif;
                // only file names are kept and full paths are rebuilt from directory below.
                var illuminationFiles = Directory.GetFiles(directory, "*LED?.tif").Select(Path.GetFileName);
                if (!illuminationFiles.Any())
                {
                    Trace.TraceInformation("LoadIlluminationFiles - No illumination files found");
                    return false;
                }

                // Every FlashLedsID value except NA needs a matching "LEDn.tif" file. One missing
                // file, a serial mismatch, a channel mismatch or a failed coefficient calculation
                // rejects the whole set, and the dictionary stays partly filled.
                foreach (var flashLed in _leds)
                {
                    // Matched by suffix on the LED's numeric value: for value n the name must end
                    // in LEDn.tif, and FirstOrDefault takes the first such name if several exist.
                    var file = illuminationFiles.FirstOrDefault(file => file.EndsWith($"LED{(int)flashLed}.tif"));
                    if (file == null)
                    {
                        return false;
                    }

                    var illuminationImage = _imageFileManager.LoadTiffImage(Path.Combine(directory, file));
                    var serialNumberInMetadata = illuminationImage.GetMetadataInstrumentSerialNumber();
                    // A null instrumentSerialNumber makes this call throw, and the catch below
                    // turns that into false.
                    if (!instrumentSerialNumber.Equals(serialNumberInMetadata))
                    {
                        Trace.TraceInformation("LoadIlluminationFiles - Serial Number Instrument doesn't match with serial number found in the illumination file", "Instrumnt SN: " + instrumentSerialNumber + " vs Metadata SN: " + serialNumberInMetadata);
                        return false;
                    }

                    var channelInMetadata = illuminationImage.GetMetadataChannel();

                    // Led7_Purple also accepts files whose channel metadata reads Led7_LongShift;
                    // every other LED needs its own enum name exactly.
                    if (flashLed == FlashLedsID.Led7_Purple)
                    {
                        if (channelInMetadata != FlashLedsID.Led7_Purple.ToString() && channelInMetadata != "Led7_LongShift")
                        {
                            Trace.TraceInformation($"{nameof(LoadIlluminationFiles)} - The expected channel doesn't match the channel found in the illumination file. Expected: {flashLed}, Found: {channelInMetadata}");
                            return false;
                        }
                    }
                    else if (flashLed.ToString() != channelInMetadata)
                    {
                        Trace.TraceInformation($"{nameof(LoadIlluminationFiles)} - The expected channel doesn't match the channel found in the illumination file. Expected: {flashLed}, Found: {channelInMetadata}");
                        return false;
                    }

                    var illuminationCoeffs = _imageProcessingManager.CalculateFlatFieldCoefficientsFromIlluminationFile(illuminationImage);

                    // A null result means the coefficients could not be computed, and the whole
                    // set is rejected.
                    if (illuminationCoeffs == null)
                    {
                        Trace.TraceInformation("LoadIlluminationFiles - Error during the calculation of illumination coefficients (divide by 0!)");
                        return false;
                    }

                    _illuminationCorrections.Add(flashLed, illuminationCoeffs);
                }
                return true;
            }
            catch (Exception e)
            {
                Trace.TraceInformation("LoadIlluminationFiles - Error during illumination files loading", e.Message);
                return false;
            }
        }

        /// <summary>
        /// Takes one photo with the cached exposure and gain and no chamber, raises
        /// NewImageAvailable with it and, in debug mode, saves it under a name built from its
        /// creation time, exposure and gain.
        /// </summary>
        public RawImage<byte> CaptureImage(int currentInLed, FlashLedsID? selectedLed)
        {
            // Math.Round with zero digits rounds halves to even: 12.5 ms becomes 12 and 13.5 ms
            // becomes 14.
            double flashTime = Round(_exposureStored, 0);
            int gain = _gainStored;

            var rawImage = TakePhoto(null, flashTime, gain, currentInLed, selectedLed);
            NewImageAvailable?.Invoke(rawImage);

            if (rawImage is not null)
            {
                if (EnvironmentManager.DebugModeUsed())
                {
                    _imageFileManager.SaveCapturedImage(rawImage, $"TriggeredImage_{rawImage.TimeCreationImage.ToString("HHmmss.fff")}_Expo_{_exposureStored}_Gain_{_gainStored}.tif", ImageCapturedType.Standard, _metaDataInstrument);
                }
            }

            return rawImage;
        }

        /// <summary>
        /// Start continuous acquisition of images
        /// </summary>
        public void StartVideoStream(int currentInLed, FlashLedsID? selectedLed)
        {
            // A fresh token source is stored here; StopVideoStream cancels whichever source this
            // field holds when it is called.
            _cts = new CancellationTokenSource();
            _loopTask = Task.Run(async () =>
            {
                // The camera process is opened once before the loop and the loop never closes it;
                // EndCameraCapture calls EndProcessCamera.
                PrepareCameraForCapture(ImageCapturedType.Standard);
                while (true)
                {
                    CaptureImage(currentInLed, selectedLed);
                    // The loop's only cancellation point: once the token is cancelled, Delay
                    // returns a cancelled task, awaiting it throws, and the loop task ends as
                    // cancelled rather than faulted.
                    await Task.Delay(0, _cts.Token);
                }
            }).ContinueWith(t => ManagedException(t), TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Turns a faulted task's exception into an ExceptionPoco for ExceptionOccured subscribers;
        /// each message line is the managed error code in hex, a dash and the exception message.
        /// </summary>
        private void ManagedException(Task task)
        {
            var ex = task.Exception?.GetBaseException();
            if (ex != null)
            {
                var message = String.Empty;
                var stackTrace = String.Empty;

                // GetBaseException stops at an AggregateException that holds more than one inner
                // exception, so this branch lists each inner message and stack trace.
                if (ex is AggregateException aggregateException)
                {
                    foreach (var exception in aggregateException.InnerExceptions)
                    {
                        message += $"{exception.GetManagedExceptionErrorCode():X} - {exception.Message}{Environment.NewLine}";
                        stackTrace += exception.StackTrace + Environment.NewLine;
                    }
                }
                else
                {
                    message += $"{ex.GetManagedExceptionErrorCode():X} - {ex.Message}{Environment.NewLine}";
                    stackTrace = ex.StackTrace + Environment.NewLine;
                }

                var exceptionPoco = new ExceptionPoco()
                {
                    Title = "Error",
                    Message = message,
                    StackTrace = stackTrace
                };

                ExceptionOccured?.Invoke(exceptionPoco);
            }
        }

        /// <summary>
        /// Cancels the loop and waits up to 2 s. A loop ended by cancellation leaves the
        /// continuation cancelled, so Wait throws and the catch drops the reference; Dispose on a
        /// task still running after the wait also throws into that catch.
        /// </summary>
        public void StopVideoStream()
        {
            try
            {
                _cts?.Cancel();

                _loopTask?.Wait(2000);
                _loopTask?.Dispose();
            }
            catch (Exception)
            {
                _loopTask = null;
            }
        }

        /// <summary>
        /// Returns null for any LED that LoadIlluminationFiles did not fill.
        /// </summary>
        public RawImage<float>? GetIlluminationCorrectionMatrix(FlashLedsID indexLed)
        {
            return _illuminationCorrections.ContainsKey(indexLed) ? _illuminationCorrections[indexLed] : null;
        }

        /// <summary>
        /// Only opens the camera process; imageType does not change what happens.
        /// </summary>
        public void PrepareCameraForCapture(ImageCapturedType imageType)
        {
            _cameraModule.StartProcessCamera();
        }
      
        private void SetCameraParametersForCapture(double flashTime, int gain)
        {
            _cameraModule.SetExposureTime(flashTime);
            _cameraModule.SetGain(gain);
        }

        /// <summary>
        /// Takes the same lock as OnParameterChanged, so a concurrent camera event cannot mix an
        /// exposure from one set with a gain from the other.
        /// </summary>
        public void StoreCameraParameters(ParametersSet param)
        {
            lock (this)
            {
                _exposureStored = param.ExposureTime;
                _gainStored = param.Gain;
            }
        }

      
        /// <summary>
        /// Captures a dark image for the chamber once per flash time; a null chamber does nothing.
        /// A capture failure is swallowed, leaving the chamber with no dark image for that flash
        /// time, and in debug mode the save is flagged as a timeout.
        /// </summary>
        private void GenerateDarkImage(ChipChamberImages chamber, double flashTime)
        {
            if(chamber == null)
                return;

            if (!chamber.IsDarkImageAlreadyCaptured(flashTime))
            {
                bool isTimeOut = false;
                RawImage<byte> debugImage = null; 
                try
                {
                    debugImage = CaptureDarkImage();
                    chamber.AddDarkImage(flashTime, debugImage);
                }
                catch (Exception)
                {
                    isTimeOut = true;
                }
                finally
                {
                    if (EnvironmentManager.DebugModeUsed())
                    {
                        _imageFileManager.SaveDarkImage(debugImage, isTimeOut, chamber.ChipCaptureInfos);
                    }
                }
            }
        }

        /// <summary>
        /// Fires a software trigger through the camera alone, without the LED block, and blocks up
        /// to _timeout for the next ImageCaptured event. The handler is attached before the trigger
        /// so a fast image is not missed, and detached in finally on both success and timeout.
        /// </summary>
        private RawImage<byte> CaptureDarkImage()
        {
            RawImage<byte>? imageReceived = null;
            AutoResetEvent newImageAvailable = new AutoResetEvent(false);
            void OnImageCaptured(RawImage<byte> image)
            {
                imageReceived = image;
                newImageAvailable.Set();
            }

            try
            {
                _cameraModule.ImageCaptured += OnImageCaptured;
                Trace.TraceInformation($"{nameof(OpticalModule)}.{nameof(CaptureDarkImage)} - Capture of dark image / Trigger soft");
                _cameraModule.TriggerCapture();

                if (!newImageAvailable.WaitOne(_timeout))
                {
                    Trace.TraceInformation($"{nameof(OpticalModule)}.{nameof(CaptureDarkImage)} - No image received before timeout");
                    throw new ManagedException(ErrorCodes.NoImageReceived, "Image capture impossible");
                }

                return imageReceived;
            }
            finally
            {
                _cameraModule.ImageCaptured -= OnImageCaptured;
            }
        }

        /// <summary>
        /// Sets exposure and gain while the selected LED moves in front of the camera, then
        /// triggers and stamps the image with exposure, gain, current and, for a selected LED, its
        /// ID, voltage and axis position. Parallel.Invoke waits for both actions and wraps any
        /// throw in an AggregateException; the catch rethrows the recorded ManagedException
        /// instead, so callers receive the hardware error itself.
        /// </summary>
        public RawImage<byte> TakePhoto(ChipChamberImages chamber, double flashTime, int gain, int currentLed, FlashLedsID? selectedLed = null)
        {
            RawImage<byte> rawImage = null;
            ManagedException parallelException = null;
            try
            {
                Trace.TraceInformation($"{nameof(OpticalModule)}.{nameof(TakePhoto)} - Start");

                var actions = new List<Action>()
                {
                    () =>
                    {
                        try
                        {
                            SetCameraParametersForCapture(flashTime, gain);
                        }
                        catch (ManagedException e)
                        {
                            parallelException = e;
                            throw;
                        }
                    },
                    () =>
                    {
                        try
                        {
                            // With no LED selected the axis stays where it is.
                            if (selectedLed != null)
                            {
                                _ledsBlock.MoveLedOnCamera(selectedLed.Value);
                            }
                        }
                        catch (ManagedException e)
                        {
                            parallelException = e;
                            throw;
                        }
                    }
                };
                Parallel.Invoke(actions.ToArray());

                // Throws from here are not recorded in parallelException, so the catch rethrows
                // them unchanged.
                rawImage = TrigAndWaitForImage(flashTime, currentLed, selectedLed);
                rawImage.Exposure = (int)flashTime;
                rawImage.Gain = gain;
                rawImage.Current = currentLed;
                if (selectedLed != null)
                {
                    rawImage.LedID = selectedLed.Value;
                    rawImage.Voltage = _ledsBlock.LedsFeatures[selectedLed.Value].Voltage;
                    // Axis position in mm rounded to three decimals, e.g. 12.34567 is stored as
                    // 12.346.
                    rawImage.LedAxisPosition = (float)Round(_ledsBlock.GetCurrentPositionMm(), 3);
                }

                return rawImage;
            }
            catch (Exception exception)
            {
                if (parallelException != null)
                {
                    throw parallelException;
                }
                throw;
            }
            finally
            {
                Trace.TraceInformation($"{nameof(OpticalModule)}.{nameof(TakePhoto)} - End");
            }
        }

        /// <summary>
        /// Each attempt starts a stopwatch, fires the LED trigger and asks the camera for an image
        /// measured from that stopwatch. An attempt is accepted only when the current check passes
        /// for a selected LED, an image arrived and its capture duration reaches flashTime. Checks
        /// run in that order and only the first failure is reported; on the last attempt, retry 4
        /// of 5 by default, it throws its own error code, otherwise the loop tries again. With
        /// nbAttempts of 0 or less the loop never runs and null is returned.
        /// </summary>
        private RawImage<byte>? TrigAndWaitForImage(double flashTime, int currentLed, FlashLedsID? selectedLed, int nbAttempts= OpticalModule.nbRetry)
        {
            RawImage<byte>? rawImage = null;
            var retry = 0;
            var lastAttempt = nbAttempts - 1;

            for (retry = 0; retry < nbAttempts; retry++)
            {
                if (retry > 0)
                {
                    // From the second attempt on, the camera is put back into trigger mode before
                    // the flash fires again.
                    Trace.TraceWarning($"{nameof(OpticalModule)} - {nameof(TrigAndWaitForImage)} - Retry", $"Retry: {retry}");
                    // Restart Camera acquisition
                    _cameraModule.SetCameraInTriggerMode();
                }

                var stopWatch = Stopwatch.StartNew();

                _ledsBlock.TrigSignalForCamera(flashTime, currentLed, selectedLed);
                rawImage = _cameraModule.WaitForImage(stopWatch);


                if (rawImage != null)
                {
                    LogImageReceivedTiming(rawImage.CaptureDuration, retry);
                }
                // The current check runs even when no image arrived, so an abnormal current takes
                // precedence over a missing image.
                if (selectedLed.HasValue && CheckAbnormalCurrent(flashTime, currentLed, selectedLed, rawImage))
                {
                    Trace.TraceWarning($"{nameof(OpticalModule)} - {nameof(TrigAndWaitForImage)} - LED of channel {selectedLed} abnormal current", $"Attempt: {retry + 1}");
                    if (retry >= lastAttempt)
                    {
                        Trace.TraceInformation($"{nameof(OpticalModule)}.{nameof(TrigAndWaitForImage)} - LED of channel {selectedLed} abnormal current");
                        throw new ManagedException(ErrorCodes.AbnormalCurrentLed, "Illumination failure");
                    }
                }
                else if (rawImage == null)
                {
                    Trace.TraceWarning($"{nameof(OpticalModule)} - {nameof(TrigAndWaitForImage)} - No image received", $"Attempt: {retry + 1}");
                    if (retry >= lastAttempt)
                    {
                        Trace.TraceInformation($"{nameof(OpticalModule)}.{nameof(TrigAndWaitForImage)} - No image received after {retry} attempts");
                        throw new ManagedException(ErrorCodes.NoImageReceived, "Image capture impossible");
                    }
                }
                else if (rawImage.CaptureDuration < flashTime)
                {
                    Trace.TraceWarning($"{nameof(OpticalModule)} - {nameof(TrigAndWaitForImage)} - image capture duration too short: {rawImage.CaptureDuration}ms (expected: {flashTime}ms)", $"Attempt: {retry + 1}");
                    if (retry >= lastAttempt)
                    {
                        Trace.TraceInformation($"{nameof(OpticalModule)}.{nameof(TrigAndWaitForImage)} - image capture duration too short: {rawImage.CaptureDuration}ms (expected: {flashTime}ms)");
                        throw new ManagedException(ErrorCodes.CameraFailure, "Camera failure");
                    }
                }
                else
                {
                    break;
                }
            }
            return rawImage;
        }

        /// <summary>
        /// i is the zero-based attempt index: an image on the first attempt is logged as
        /// information, a later one as a warning carrying the retry count.
        /// </summary>
        private static void LogImageReceivedTiming(int captureDuration, int i)
        {
            var debugMessage = i > 0 ? $"nb retry: {i}" : Empty;
            var message = $"{nameof(OpticalModule)}.{nameof(TrigAndWaitForImage)} - Image received (duration: {captureDuration}ms)";

            if (i == 0)
            {
                Trace.TraceInformation(message, debugMessage);
            }
            else
            {
                Trace.TraceWarning(message, debugMessage);
            }
        }

        /// <summary>
        /// Leaves the check and the recording of currents to the LED block, passing the image's
        /// creation time, or the current time when no image arrived. On failure with an image, that
        /// image is saved as Failed whether or not debug mode is on; callers only reach here with
        /// selectedLed set.
        /// </summary>
        private bool CheckAbnormalCurrent(double flashTime, int currentLed, FlashLedsID? selectedLed, RawImage<byte>? imageReceived)
        {
            var captureTime = imageReceived?.TimeCreationImage ?? DateTime.Now;

            var isIlluminationFailure = _ledsBlock.CheckAndSaveCurrents(flashTime, currentLed, selectedLed, captureTime);
            if (isIlluminationFailure && imageReceived != null)
            {
                _imageFileManager.SaveCapturedImage(imageReceived, $"AbnormalCurrent_{imageReceived.TimeCreationImage.ToString("HHmmss.fff")}_{selectedLed.Value.ToString()}_Expo_{flashTime}.tif", ImageCapturedType.Failed, _metaDataInstrument);
            }
            return isIlluminationFailure;
        }

        public void EndCameraCapture()
        {
            _cameraModule.EndProcessCamera();
        }

        #endregion

        /// <summary>
        /// Forwards the chamber details to ChamberImagesAvailable, always with the MicroscopeLed
        /// scan option.
        /// </summary>
        public void NotifyAllChamberImagesGenerated(string jobID, string chipID, string chamberID, List<string> channelsID, int numberOfTiles)
        {
            ChamberImagesAvailable?.Invoke(jobID, chipID, chamberID, channelsID, numberOfTiles, (int)ScanOptions.MicroscopeLed);
        }

        /// <summary>
        /// Prefix of the Ratio, RatioMin and RatioMax parameters read and written in the Ratio
        /// region.
        /// </summary>
        const string _ratioMeasurementParamsBaseName = "Optical.RatioMeasurement.";
        /// <summary>
        /// _ratioImage, _ratioCalculated and _ratioAccepted keep the last MeasureRatioOnImage
        /// result for GetCalculatedRatioInfo.
        /// </summary>
        RawImage<byte> _ratioImage;
        float _ratioCalculated;
        bool _ratioAccepted;


        #region AutoAdjustLeds
        
        object lck;

        /// <summary>
        /// Best position per LED from the last completed sweep; null until a sweep finishes for
        /// that LED or after a reset.
        /// </summary>
        private Dictionary<FlashLedsID, float?> _bestLedPositions;

        /// <summary>
        /// Resets the seven LED keys to null; GetAutoAdjustedLedPosition indexes the dictionary
        /// directly, so only these keys can be read.
        /// </summary>
        private void InitializeBestLedPositions()
        {
            _bestLedPositions[FlashLedsID.Led1_Blue] = null;
            _bestLedPositions[FlashLedsID.Led2_Teal] = null;
            _bestLedPositions[FlashLedsID.Led3_Green] = null;
            _bestLedPositions[FlashLedsID.Led4_Yellow] = null;
            _bestLedPositions[FlashLedsID.Led5_Red] = null;
            _bestLedPositions[FlashLedsID.Led6_DeepRed] = null;
            _bestLedPositions[FlashLedsID.Led7_Purple] = null;
        }

        /// <summary>
        /// Writes a CSV for one LED, named by its numeric value, into the environment manager's
        /// adjustment folder (created if missing), replacing any earlier file. It holds a header
        /// with channel and wavelength, a column line, then one position;power row per step with
        /// three decimals; an empty list writes nothing.
        /// </summary>
        private void SaveBestLedPositionInCsv(FlashLedsID ledId, double waveLength, List<(float position, double power)> values)
        {
            if (values.Count == 0) return;
            var folder = EnvironmentManager.QX700InstrumentControllerAdjustmentFolderCreateIfNotExist().FullName;
            var filename = $"Led{(int)ledId}PositionAdj.csv";
            var lines = new List<string>
            {
                $"Channel: {(int)ledId} {ledId}- Wave length {waveLength}(nm)",
                $"Position(mm);Power(mW);"
            };
            foreach (var value in values)
            {
                lines.Add($"{value.position:0.000};{value.power:0.000}");
            }
            File.WriteAllLines(Path.Combine(folder, filename), lines);
        }

        /// <summary>
        /// Centres a window of LedPositionAdjustmentWidth on the LED's reference position, clamps
        /// its start at 0, rounds both ends to 0.001 and returns how many positions of
        /// LedPositionAdjustementStep fit with both ends included. Example: reference 5, width 2,
        /// step 0.25 gives 4 to 6 and Floor(2 / 0.25 + 1) = 9; reference 0.5 with the same width
        /// starts at 0, ends at 1.5 and gives 7.
        /// </summary>
        private int CountStepsForAutoAdjustLedPosition(FlashLedsID ledId, out float minPosition, out float maxPosition)
        {
            var refPosition = _ledsBlock.GetLedPositionParameter(ledId);
            minPosition = Max(0f, (float)Round(refPosition - _ledsBlock.AutoAdjustLedsPositionsCommonParams.LedPositionAdjustmentWidth / 2f, 3));
            maxPosition = (float)Round(refPosition + _ledsBlock.AutoAdjustLedsPositionsCommonParams.LedPositionAdjustmentWidth / 2f, 3);
            return (int)Floor((maxPosition - minPosition) / (float)_ledsBlock.AutoAdjustLedsPositionsCommonParams.LedPositionAdjustementStep + 1);
        }

        /// <summary>
        /// Sweeps the LED through the window with one flash per position, reading power after
        /// DelayBeforeReadTPM and waiting CoolingDelay between flashes. currentStep is shared by
        /// ref so progress runs on across LEDs in the NA sequence. After a full sweep the
        /// highest-power position becomes the best one and all readings go to CSV; a cancellation
        /// returns early and stores neither.
        /// </summary>
        [AuthorizedStatus(ModuleStatus.READY)]
        private void AutoAdjustLedPositionInternal(FlashLedsID LedId, bool saveBestValueInParam, ref int currentStep, int stepCount)
        {
            var values = new List<(float position, double power)>();

            var waveLength = _ledsBlock.LedsFeatures[LedId].LedAdjustmentParams.WavesLength;
            // The power meter is set to this LED's wavelength before any reading is taken.
            _powerMeter.SetWaveLength(waveLength);

            // minPos receives the count of positions; the window ends come back through
            // minPosition and maxPosition.
            var minPos = CountStepsForAutoAdjustLedPosition(LedId, out var minPosition, out var maxPosition);

            var pos = minPosition;
            // Only the very first step of a sequence emits a zero-power point at the window start,
            // with step 0, before any flash.
            if (currentStep == 1)
            {
                NewValueAutoAdjustLedPosition?.Invoke(LedId, pos, 0, 0, stepCount);
            }

            for (var i = 1; i <= minPos; i++)
            {
                if (i != 1)
                {
                    // The cooling wait is skipped before the first flash of each LED.
                    Delay(_ledsBlock.AutoAdjustLedsPositionsCommonParams.CoolingDelay).Wait();
                }
                _ledsBlock.MoveLedOnPosition(LedId, pos);
                _ledsBlock.TrigSignalForCamera(_ledsBlock.AutoAdjustLedsPositionsCommonParams.FlashTime, _ledsBlock.LedsFeatures[LedId].Current, LedId);
                Delay(_ledsBlock.AutoAdjustLedsPositionsCommonParams.DelayBeforeReadTPM).Wait();
                var value = _powerMeter.ReadPower();

                values.Add(new(pos, value));
                NewValueAutoAdjustLedPosition?.Invoke(LedId, pos, (float)value, currentStep, stepCount);

                // The flash must end before the cancellation check and the next move.
                _ledsBlock.WaitFlashPulseTerminated();

                if (_cancelLedPositionTask.IsCancellationRequested)
                {
                    return; // nothing more to do on this thread
                }

                // Rounding each position to 0.001 keeps float drift out of the sequence: from 4
                // with step 0.25 the positions are 4.25, 4.5 and so on.
                pos = (float)Round(pos + _ledsBlock.AutoAdjustLedsPositionsCommonParams.LedPositionAdjustementStep, 3);
                currentStep++;
            }

            // MaxBy returns the first reading with the highest power, so among equal powers the
            // lower position wins.
            var bestPos = values.MaxBy(v => v.power).position;
            SaveBestLedPositionInCsv(LedId, waveLength, values);

            _bestLedPositions[LedId] = bestPos;
        }

        /// <summary>
        /// Requests cancellation; the sweep notices it after its current flash pulse ends. The
        /// catch runs only if Cancel itself throws.
        /// </summary>
        public void StopAutoAdjustLedPositionSequence()
        {
            try
            {
                _cancelLedPositionTask?.Cancel();
            }
            catch (Exception)
            {
                _ledPositionTask?.Wait(20000);
                _ledPositionTask.Dispose();
                _ledPositionTask = null;
            }
        }

        /// <summary>
        /// The command body starts the sweep task and blocks on it, so the command ends when the
        /// sweep ends or is cancelled. NA resets the table, sums the step counts of every LED so
        /// progress runs from 1 to the total across the whole sequence, and sweeps the LEDs in
        /// turn; a single LED clears only its own entry and counts only its own steps.
        /// </summary>
        [AuthorizedStatus(ModuleStatus.READY)]
        public IRoboticCmd AutoAdjustLedPosition(FlashLedsID LedId)
        {
            return CommandManager.RunCmd(() =>
            {
                _cancelLedPositionTask = new CancellationTokenSource();
                _ledPositionTask = Task.Run(() =>
                {
                    if (LedId == FlashLedsID.NA)
                    {
                        InitializeBestLedPositions();

                        var stepCount = 0;
                        // Enum.GetValues also returns NA, so NA is filtered out of the step count
                        // and of the sequence below.
                        foreach (FlashLedsID i in _leds)
                        {
                             stepCount += CountStepsForAutoAdjustLedPosition(i, out var minPosition, out var maxPosition);
                        }
                        var currentStep = 1;
                        foreach (FlashLedsID i in _leds)
                        {
                            AutoAdjustLedPositionInternal(i, true, ref currentStep, stepCount);
                            if(_cancelLedPositionTask.IsCancellationRequested)
                                return; // nothing more to do on this thread
                        }
                    }
                    else
                    {
                        _bestLedPositions[LedId] = null;
                        var currentStep = 1;
                        var stepCount = CountStepsForAutoAdjustLedPosition(LedId, out var minPosition, out var maxPosition);
                        AutoAdjustLedPositionInternal(LedId, false, ref currentStep, stepCount);
                    }
                });
                // Wait rethrows any sweep exception wrapped in an AggregateException inside the
                // command.
                _ledPositionTask.Wait();
            });
        }

        /// <summary>
        /// Measures one LED at its reference position and stored current, then reports it as a
        /// current-adjustment point with CurrentStep 2 and StepCount 0, found when the power lies
        /// within CurrentTolerance of CurrentSetupPoint. Example: set point 10 mW, tolerance 0.5
        /// and reading 9.7 give |0.3| ≤ 0.5, so CurrentFound is true.
        /// </summary>
        public double LedPowerMeasure(FlashLedsID LedId)
        {
            double measureOneLed(FlashLedsID led)
            { 
                _powerMeter.SetWaveLength(_ledsBlock.LedsFeatures[led].LedAdjustmentParams.WavesLength);

                //Set led to reference position
                _ledsBlock.MoveLedOnPosition(led, _ledsBlock.GetLedPositionParameter(led));

                //Set led to reference current 
                _ledsBlock.TrigSignalForCamera(_ledsBlock.AutoAdjustLedsPositionsCommonParams.FlashTime, _ledsBlock.LedsFeatures[led].Current, led);
                Delay(_ledsBlock.AutoAdjustLedsPositionsCommonParams.DelayBeforeReadTPM).Wait();

                return _powerMeter.ReadPower();
            }
            
            var ledPower = measureOneLed(LedId);

            var setPoint = _ledsBlock.LedsFeatures[LedId].LedAdjustmentParams.CurrentSetupPoint;
            var tolerance = _ledsBlock.LedsFeatures[LedId].LedAdjustmentParams.CurrentTolerance;
            
            var currentMaxPowerMw = setPoint - ledPower;

            AutoAdjustLedCurrentPoco poco = new AutoAdjustLedCurrentPoco
            {
                LedId = LedId,
                CurrentMa = (float)_ledsBlock.LedsFeatures[LedId].Current,
                PowerMw = (float)ledPower,
                CurrentStep = 2,
                StepCount = 0,
                SetupPoint = (float)setPoint,
                CurrentFound = Abs(currentMaxPowerMw) <= tolerance
            };

            NewValueAutoAdjustLedCurrent?.Invoke(poco);

            return ledPower;
        }

        /// <summary>
        /// An LED without a key, such as NA, makes the indexer throw KeyNotFoundException.
        /// </summary>
        public float? GetAutoAdjustedLedPosition (FlashLedsID led)
        {
            return _bestLedPositions[led];
        }

        #endregion

        #region AutoAdjustLedCurrent

        /// <summary>
        /// Same layout as the position CSV, with current in mA in the first column and a file named
        /// after the LED's numeric value.
        /// </summary>
        private void SaveBestLedCurrentInCsv(FlashLedsID ledId, double waveLength, List<(float current, double power)> values)
        {
            if (values.Count == 0) return;
            var folder = EnvironmentManager.QX700InstrumentControllerAdjustmentFolderCreateIfNotExist().FullName;
            var filename = $"Led{(int)ledId}CurrentAdj.csv";
            var lines = new List<string>
            {
                $"Channel: {(int)ledId} {ledId}- Wave length {waveLength}(nm)",
                $"Current(mA);Power(mW);"
            };
            foreach (var value in values)
            {
                lines.Add($"{value.current:0.000};{value.power:0.000}");
            }
            File.WriteAllLines(Path.Combine(folder, filename), lines);
        }

        /// <summary>
        /// Bisects the LED current between 0 and MaxCurrent at the reference position until power
        /// lies within tolerance of the set point or MaxIteration - 1 flashes have run, since count
        /// starts at 1 and the loop needs count &lt; MaxIteration. Misses are reported as they
        /// happen and the final result once after the loop; a found current is saved to parameters
        /// if requested, and all readings go to CSV.
        /// </summary>
        [AuthorizedStatus(ModuleStatus.READY)]
        public void AutoAdjustLedCurrentInternal(FlashLedsID ledId, bool saveBestValueInParam, ref int currentStep, int stepCount)
        {
            double result = 0.0;
            var attenuatedLedCurrentMa = 0;
            var values = new List<(float current, double power)>();

            var waveLength = _ledsBlock.LedsFeatures[ledId].LedAdjustmentParams.WavesLength;
            var posLed = _ledsBlock.GetLedPositionParameter(ledId);
            var setPoint = _ledsBlock.LedsFeatures[ledId].LedAdjustmentParams.CurrentSetupPoint;
            var tolerance = _ledsBlock.LedsFeatures[ledId].LedAdjustmentParams.CurrentTolerance;
            int maxCurrentMaLoc = _ledsBlock.LedsFeatures[ledId].MaxCurrent;
            var minCurrentMaLoc = 0;

            var count = 1;
            var currentFound = false;
            // The first step of a sequence emits a zero point with step 0 and CurrentFound null
            // before any flash.
            if (currentStep == 1)
            {
                var poco = new AutoAdjustLedCurrentPoco
                {
                    LedId = ledId,
                    CurrentMa = 0,
                    PowerMw = 0,
                    CurrentStep = 0,
                    StepCount = stepCount,
                    SetupPoint = (float)setPoint,
                    CurrentFound = null
                };

                NewValueAutoAdjustLedCurrent?.Invoke(poco);
            }

            _powerMeter.SetWaveLength(waveLength);

            _ledsBlock.MoveLedOnPosition(ledId, posLed);

            while (count < _ledsBlock.AutoAdjustLedsCurrentsCommonParams.MaxIteration && !currentFound)
            {
                if (count > 1)
                {
                    Delay(_ledsBlock.AutoAdjustLedsCurrentsCommonParams.CoolingDelay).Wait();
                }

                // Shifting right halves the sum rounding down: bounds 0 and 1000 give 500, then
                // 500 and 1000 give 750, then 500 and 750 give 625.
                attenuatedLedCurrentMa = (maxCurrentMaLoc + minCurrentMaLoc) >> 1;

                _ledsBlock.TrigSignalForCamera(_ledsBlock.AutoAdjustLedsCurrentsCommonParams.FlashTime, attenuatedLedCurrentMa, ledId);
                Delay(_ledsBlock.AutoAdjustLedsCurrentsCommonParams.DelayBeforeReadTPM).Wait();
                result = _powerMeter.ReadPower();

                values.Add(new((float)attenuatedLedCurrentMa, result));

                var currentMaxPowerMw = setPoint - result;
                // A reading within tolerance stops the search at this current; otherwise power
                // below the set point raises the lower bound and power above lowers the upper
                // bound.
                if (Abs(currentMaxPowerMw) <= tolerance)
                {
                    currentFound = true;
                }
                else
                {
                    if (currentMaxPowerMw > 0)
                    {
                        minCurrentMaLoc = attenuatedLedCurrentMa;
                    }
                    else
                    {
                        maxCurrentMaLoc = attenuatedLedCurrentMa;
                    }
                    var poco = new AutoAdjustLedCurrentPoco
                    {
                        LedId = ledId,
                        CurrentMa = attenuatedLedCurrentMa,
                        PowerMw = (float)result,
                        CurrentStep = currentStep,
                        StepCount = stepCount,
                        SetupPoint = (float)setPoint,
                        CurrentFound = null
                    };

                    NewValueAutoAdjustLedCurrent?.Invoke(poco);
                }


                count++;
                currentStep++;

                _ledsBlock.WaitFlashPulseTerminated();

                // A cancellation returns before the final report, the parameter save and the CSV.
                if (_cancelLedCurrentTask.IsCancellationRequested)
                {
                    return; // nothing more to do on this thread
                }
            }
            // Pads progress so each LED advances it by the same amount. Example: MaxIteration 10
            // with a hit on the third flash leaves count 4 and currentStep 4 from a start of 1,
            // padded to 10; without a hit count ends at 10 and currentStep is already 10.
            currentStep += (_ledsBlock.AutoAdjustLedsCurrentsCommonParams.MaxIteration - count);

            var autoAdjustLedCurrentPoco = new AutoAdjustLedCurrentPoco
            {
                LedId = ledId,
                CurrentMa = attenuatedLedCurrentMa,
                PowerMw = (float)result,
                CurrentStep = currentStep,
                StepCount = stepCount,
                SetupPoint = (float)setPoint,
                CurrentFound = currentFound
            };

            NewValueAutoAdjustLedCurrent?.Invoke(autoAdjustLedCurrentPoco);

            // Only a found current is written to parameters, and only when saveBestValueInParam is
            // set; the CSV is written either way.
            if (saveBestValueInParam & currentFound)
            {
                _ledsBlock.SaveLEDCurrentInParameters(ledId, attenuatedLedCurrentMa);
            }
            SaveBestLedCurrentInCsv(ledId, waveLength, values);
        }

        /// <summary>
        /// Requests cancellation; the bisection notices it after its current flash pulse ends, and
        /// the catch runs only if Cancel throws.
        /// </summary>
        public void StopAutoAdjustLedCurrentSequence()
        {
            try
            {
                _cancelLedCurrentTask?.Cancel();
            }
            catch (Exception)
            {
                _ledCurrentTask?.Wait(20000);
                _ledCurrentTask.Dispose();
                _ledCurrentTask = null;
            }
        }

        /// <summary>
        /// Same command-and-task pattern as AutoAdjustLedPosition, except that a single LED also
        /// saves its current to parameters, because true is passed in both branches.
        /// </summary>
        [AuthorizedStatus(ModuleStatus.READY)]
        public IRoboticCmd AutoAdjustLedCurrent(FlashLedsID LedId)
        {
            return CommandManager.RunCmd(() =>
            {
                _cancelLedCurrentTask = new CancellationTokenSource();
                _ledCurrentTask = Task.Run(() =>
                {
                    if (LedId == FlashLedsID.NA)
                    {
                        // Each LED gets MaxIteration steps: MaxIteration - 1 from the padded
                        // bisection plus the increment after it.
                        var stepCount = _ledsBlock.AutoAdjustLedsCurrentsCommonParams.MaxIteration * _leds.Length;
                        var currentStep = 1;
                        foreach (FlashLedsID i in _leds)
                        {
                            AutoAdjustLedCurrentInternal(i, true, ref currentStep, stepCount);
                            if (_cancelLedCurrentTask.IsCancellationRequested)
                                return; // nothing more to do on this thread
                            // Following the example above, an LED that started at 1 ends at 10 and
                            // this moves the next LED's first step to 11.
                            currentStep++;
                        }
                    }
                    else
                    {
                        var currentStep = 1;
                        var stepCount = _ledsBlock.AutoAdjustLedsCurrentsCommonParams.MaxIteration;
                        AutoAdjustLedCurrentInternal(LedId, true, ref currentStep, stepCount);
                    }
                });
                _ledCurrentTask.Wait();
            });

        }

        #endregion
        #region Ratio

        /// <summary>
        /// Photographs with the given exposure, gain, current and channel, has the image processing
        /// manager compute the pixel ratio in the ROI using RonchiSignalPeriod, and accepts it when
        /// it lies within RatioMin and RatioMax inclusive. _ratioAccepted is reset first, so a
        /// failed run never reports acceptance, while the previous image and ratio stay if the
        /// capture throws.
        /// </summary>
        public void MeasureRatioOnImage(RatioMeasurementParams ratioParams)
        {
            _ratioAccepted = false;
            try
            {
                Trace.TraceInformation($"{nameof(OpticalModule)}.{nameof(MeasureRatioOnImage)} - Start Measure Pixel Size");

                _ratioImage = TakePhoto(null, ratioParams.Exposure, ratioParams.Gain, ratioParams.Current, (FlashLedsID)ratioParams.Channel);
                _ratioCalculated = _imageProcessingManager.MeasureImagePixelRatio(_ratioImage,
                    ratioParams.RonchiSignalPeriod,
                    ratioParams.ROI_X, ratioParams.ROI_Y, ratioParams.ROI_Width, ratioParams.ROI_Height);
                if (_ratioCalculated >= ratioParams.RatioMin && _ratioCalculated <= ratioParams.RatioMax)
                    _ratioAccepted = true;

                if (_ratioImage is not null && EnvironmentManager.DebugModeUsed())
                {
                    // InvariantCulture fixes the decimal mark in the file name to a dot, with two
                    // decimals: 1.2345 appears as 1.23.
                    _imageFileManager.SaveCapturedImage(_ratioImage, $"RatioImage_{_ratioImage.TimeCreationImage.ToString("HHmmss.fff")}_PixelSize_{_ratioCalculated.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)}.tif", ImageCapturedType.Ratio, _metaDataInstrument);
                }
            }
            catch (Exception e)
            {
                Trace.TraceError($"{nameof(OpticalModule)}.{nameof(MeasureRatioOnImage)} - Error during measure of image ratio", e.Message);
                throw;
            }
            finally
            {
                Trace.TraceInformation($"{nameof(OpticalModule)}.{nameof(MeasureRatioOnImage)} - End Measure Pixel Size");
            }
        }

        /// <summary>
        /// Writes the ratio to the Ratio parameter marked as adjusted, persists it with Update and
        /// copies it into the instrument metadata. Any failure is traced and replaced by a new
        /// ManagedException.
        /// </summary>
        public void StoreRatioImageParameter (float ratio)
        {
            try
            {
                IParameter param = ParametersManager.GetParameter($"{_ratioMeasurementParamsBaseName}Ratio");
                param.Value = ratio;
                param.IsAdjusted = true;
                ParametersManager.SetParameter(param);
                ParametersManager.Update();
                _metaDataInstrument.PixelRatio = ratio;
            }
            catch
            {
                Trace.TraceError("Error during saving parameter for Ratio");
                throw new ManagedException("errorMsg");
            }
         }

        /// <summary>
        /// Reads the stored ratio and its bounds and returns whether the ratio lies within them
        /// inclusive: 1.5 with bounds 1.4 and 1.6 gives true. ratio is set before the bounds are
        /// read, and a failure reading any of the three becomes a ManagedException.
        /// </summary>
        public bool GetRatioImageParameter(out float ratio)
        {
            try
            {
                ratio = ParametersManager.GetParameter($"{_ratioMeasurementParamsBaseName}Ratio").GetValue().GetSingle();
                float ratioMin = ParametersManager.GetParameter($"{_ratioMeasurementParamsBaseName}RatioMin").GetValue().GetSingle();
                float ratioMax= ParametersManager.GetParameter($"{_ratioMeasurementParamsBaseName}RatioMax").GetValue().GetSingle();
                if (ratio >= ratioMin && ratio <= ratioMax)
                    return true;
                return false;
            }
            catch
            {
                var errorMsg = "Error during loading parameter for Ratio";
                Trace.TraceError(errorMsg);
                throw new ManagedException(errorMsg);
            }

        }

        /// <summary>
        /// Get the ratio calulated by the pixel ratio measurement
        /// </summary>
        /// <returns>
        /// agrument ratio: the ratio value calculated
        /// agrument ratioImage: took image for ratio measure calculation
        /// returned true if the calculation is in tolerance, otherwise falase
        /// </returns>
        public bool GetCalculatedRatioInfo(out float ratio, out RawImage<byte> ratioImage)
        {
            ratio = _ratioCalculated;
            ratioImage = _ratioImage;
            return _ratioAccepted;
        }
        #endregion

        /// <summary>
        /// Waits through the command manager for a command such as those returned by the
        /// auto-adjust methods.
        /// </summary>
        public IRoboticCmd WaitEndCmd(IRoboticCmd cmd, int timeout, bool throwException = false)
        {
            return CommandManager.WaitEndCmd(cmd, timeout, throwException);
        }

        #region ImportExport
        /// <summary>
        /// Collects the adjustable parameters under each prefix, throws when none are found, and
        /// writes the parameters manager's serialized bytes to filename, replacing any existing
        /// file.
        /// </summary>
        public void ExportOpticalParameters(string filename)
        {
            List<IParameter> parametersForExport = new List<IParameter>();
            foreach (var item in paramsListForImportExport)
            {
                List<IParameter> adjustableParameters = ParametersManager.GetAdjustableParametersList(item);
                parametersForExport.AddRange(adjustableParameters);
            }
            if (parametersForExport.Count <= 0)
                throw new ManagedException("No optical parameters found!");

            var jsonRawData = ParametersManager.GetSerializedParameters(parametersForExport);
            File.WriteAllBytes(filename, jsonRawData);
        }

        /// <summary>
        /// Parses the file into parameters and a checksum and rejects it when the hash recomputed
        /// over all parsed parameters differs, before any filtering. It then keeps only adjustable
        /// parameters under the prefixes, applies and persists them, and reloads the LED block
        /// parameters.
        /// </summary>
        public void ImportOpticalParameters(string filename)
        {
            byte[] data = File.ReadAllBytes(filename);
            (List<IParameter> parameters, string checkSum) = ParametersManager.ParseJsonData(data);

            List<IParameter> allParameters = parameters;

            if (ParametersManager.ComputeHashKey(parameters) != checkSum)
            {
                throw new ManagedException(ErrorCodes.LoadedCorruptedParameters, "Instrument parameters are corrupted");
            }

            // Both conditions must hold: a matching name prefix and ParameterKind.Adjustable;
            // other parsed entries are checked by the hash but never applied.
            List<IParameter> parametersFiltered = allParameters.FindAll(a =>
                    paramsListForImportExport.Any(x => a.Name.StartsWith(x)) && a.Kind == ParameterKind.Adjustable);

            if (parametersFiltered.Count <= 0)
                throw new ManagedException("No optical parameters found!");

            // Declaring the loop variable as Parameter casts each IParameter to that concrete
            // type, so an entry of any other IParameter type throws InvalidCastException.
            foreach (Parameter item in parametersFiltered)
            {
                ParametersManager.SetParameter(item);
            }
            ParametersManager.Update();

            // Runs after Update, once the imported values are persisted.
            _ledsBlock.LoadLedsBlockParameters();
        }
        #endregion
    }
}
