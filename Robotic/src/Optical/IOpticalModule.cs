using CommonData;
using CommonData.Data;
using CommunicationPocos;
using CommonData.EnumTypes;
using Robotic.RoboticCommand;
using System.ComponentModel;

namespace Robotic.Optical
{

    /// <summary>
    /// Interface of the global optical module.
    /// </summary>
    /// <remarks>This module drives two cameras (led A and led B)<br/>
    /// It also drives three leds modules, one for each camera (LedB and LedG) and one for the camera LedA<br/>
    /// Its style is different as for the other modules to make is compatible with the Camera driver;
    /// Specific explicit methods used by outside modules are :<br/>
    /// - <see cref="TakePhoto(ChipChamberImages, double, int, int, CommonDataEnumTypes.FlashLedsID?)"/><br/> 
    /// - <see cref="PrepareCameraForCapture(ImageCapturedType)"/><br/> 
    /// - <see cref="EndCameraCapture"/><br/>
    /// - <see cref="LoadIlluminationFiles(string, string)"/>
    /// - <see cref="GetIlluminationCorrectionMatrix(CommonDataEnumTypes.FlashLedsID)"/>
    /// All other methods are used by outside module that are ont module of the RobotControl application<br/>
    /// Example of those north-used methods : <br/>
    /// - Camera commands methods used by the optical IHM module<br/>
    /// - Led commands methods used by the optical IHM module<br/>
    /// Please try avoiding the use of board commands to written clear methods usable in simulation mode.</remarks>
    public interface IOpticalModule : IModuleBase, INotifyPropertyChanged
    {
        /// <summary>
        ///  OpticalModule Submodules 
        /// </summary>
        public ILedsBlock LedsBlock { get; }

        /// <summary>
        ///  OpticalModule Submodules 
        /// </summary>
        public ICameraModule CameraModule { get; }

      
        #region Events for update receivers
        /// <summary>
        /// The first five arguments match NotifyAllChamberImagesGenerated: job, chip and chamber
        /// IDs, channel list and tile count.
        /// </summary>
        event Action<string, string, string, List<string>, int, int> ChamberImagesAvailable;
        /// <summary>
        /// Raises ChamberImagesAvailable for one chamber once all of its images exist.
        /// </summary>
        void NotifyAllChamberImagesGenerated(string jobID, string chipID, string chamberID, List<string> channelsID, int numberOfTiles);
     

  
        /// <summary>
        /// Waits up to timeout for cmd to end. With throwException set, an error ends as an
        /// exception.
        /// </summary>
        IRoboticCmd WaitEndCmd(IRoboticCmd cmd, int timeout, bool throwException = false);

        /// <summary>
        /// Raised when the camera parameter set changes.
        /// </summary>
        event ParameterChangeHandler ParameterChanged;

        #endregion

        /// <summary>
        /// Start video stream for optical IHM specific (specific led current)
        /// </summary>
        /// <param name="currentInLed">Led current to be applied for this capture (only on optical IHM display)</param>
        /// <param name="selectedLed">Led to be activated</param>
        void StartVideoStream(int currentInLed, CommonDataEnumTypes.FlashLedsID? selectedLed);

        /// <summary>
        /// Stop video stream for optical IHM specific 
        /// </summary>
        void StopVideoStream();

        /// <summary>
        /// Capture image for optical IHM specific
        /// </summary>
        /// <param name="currentInLed">Led current to be applied for this capture (only on optical IHM display)</param>
        /// <param name="selectedLed">Led to be activated</param>
        RawImage<byte> CaptureImage(int currentInLed, CommonDataEnumTypes.FlashLedsID? selectedLed);

        /// <summary>
        /// Take a Chip Photo
        /// </summary>
        /// <param name="chamber"> Chip Chamber position identifier </param>
        /// <param name="flashTime"> Flash time </param>
        /// <param name="gain"> Gain to be applied on the current active camera </param>
        /// <param name="currentLed"> Photo's led current </param>
        /// <param name="selectedLed"> Led to activate. If not definied photo for all leds defined by LED_SET_TO_CAPTURE config variable is taken </param>
        /// <returns> Image taken</returns>
        RawImage<byte> TakePhoto(ChipChamberImages chamber, double flashTime, int gain, int currentLed,CommonDataEnumTypes.FlashLedsID? selectedLed=null);

        /// <summary>
        /// Prepare camera before capture ( setting LED position on camera, Camera exposure time,  Camera gain, Start pulse from board ) 
        /// </summary>
        /// <param name="imageType"> Start capture sequence for a tile type /IHM advanced type </param>
        void PrepareCameraForCapture(ImageCapturedType imageType);

        /// <summary>
        /// Stop capture sequence ( Move led A and led B to reference ) 
        /// </summary>
        void EndCameraCapture();


        /// <summary>
        /// The result tells whether the illumination files for this serial number were loaded.
        /// </summary>
        bool LoadIlluminationFiles(string directory, string serialNumber);
        /// <summary>
        /// Returns the float correction matrix for one LED, so LoadIlluminationFiles must have
        /// succeeded first.
        /// </summary>
        RawImage<float> GetIlluminationCorrectionMatrix(CommonDataEnumTypes.FlashLedsID indexLed);



        /// <summary>
        /// Measure ratio of two selected leds on specific point(s) and record the result of the measurement
        /// </summary>
        /// <param name="ratioParams">Ratio Parameters</param>
        void MeasureRatioOnImage(RatioMeasurementParams ratioParams);

        /// <summary>
        /// Get ration from measure, 
        /// if no measure has been performed -> use the value store in parameters
        /// </summary>
        /// <param name="RatioImagePoco">Ratio information</param>
        bool GetCalculatedRatioInfo(out float RatioImagePoco, out RawImage<byte> ratioImage);

        /// <summary>
        /// Store ratio info in parameter file
        /// </summary>
        void StoreRatioImageParameter(float ratio);

        /// <summary>
        /// Get Ratio value stored in parameters
        /// </summary>
        /// <returns>true if no previous measure is present to create new optical measurement for supervision DB test</returns>
        
        bool GetRatioImageParameter(out float ratio);

        /// <summary>
        /// New image available signal from camera
        /// </summary>
        event Action<RawImage<byte>>? NewImageAvailable;

        /// <summary>
        /// Store all new camera parameters defined by user (and not exposure time and gain) 
        /// </summary>
        /// <param name="param"> Parameters to be added </param>
        void StoreCameraParameters(ParametersSet param);


        /// <summary>
        /// For flying mode tests
        /// </summary>
        event Action<ExceptionPoco> ExceptionOccured;
        /// <summary>
        /// Reports intermediate values of the LED position auto adjustment, one event per step.
        /// </summary>
        event Action<CommonDataEnumTypes.FlashLedsID, float, float, int, int> NewValueAutoAdjustLedPosition;
        /// <summary>
        /// Runs the adjustment as a robotic command. StopAutoAdjustLedPositionSequence ends it
        /// early.
        /// </summary>
        IRoboticCmd AutoAdjustLedPosition(CommonDataEnumTypes.FlashLedsID LedID);
        void StopAutoAdjustLedPositionSequence();
        /// <summary>
        /// Null when no adjusted position is available for that LED.
        /// </summary>
        float? GetAutoAdjustedLedPosition(CommonDataEnumTypes.FlashLedsID led);
        /// <summary>
        /// Same pattern for the LED current adjustment, with its own stop method.
        /// </summary>
        event Action<AutoAdjustLedCurrentPoco> NewValueAutoAdjustLedCurrent;
        IRoboticCmd AutoAdjustLedCurrent(CommonDataEnumTypes.FlashLedsID LedID);
        void StopAutoAdjustLedCurrentSequence();
        /// <summary>
        /// Measures the optical power delivered by one LED.
        /// </summary>
        double LedPowerMeasure(CommonDataEnumTypes.FlashLedsID LedId);
        /// <summary>
        /// Export and import move the optical parameters to and from a file.
        /// </summary>
        void ExportOpticalParameters(string filename);
        void ImportOpticalParameters(string filename);
        void LoadParameters();
        /// <summary>
        /// Marks the camera as busy so other users can check before taking it.
        /// </summary>
        bool CameraInUse { get; set; }
    }
}
