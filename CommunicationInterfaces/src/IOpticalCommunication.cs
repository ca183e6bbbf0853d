/*
 * Declares the optical module's contract: camera setup, photo and video capture, LED position and
 * current auto-adjustment, ratio images, and parameter import and export. Launch methods return a
 * RoboticCmdPoco, which CheckOpticalCmdStatus takes and returns again so a caller can poll it.
 * Results also arrive through the events below.
 */
using CommunicationPocos;
using CommonDataEnumTypes;
using GalvoTro.Communication.Grpc.Shared;
using System;

namespace CommunicationInterfaces
{
    public interface IOpticalCommunication : ICommunicationModule
    {
        #region Commands
        public OpticalPoco GetProperties();

        public void OpticalModuleInitialize();

        /// <summary>
        /// Take a photo
        /// </summary>
        public void TakePhoto(Int32 currentInLed, Int32 selectedLed);
        public void StopVideoStream();
        public void StartVideoStream(Int32 currentInLed, Int32 selectedLed);
        /// <summary>
        /// Takes a command returned by a launch method and returns a RoboticCmdPoco reflecting that
        /// command's status.
        /// </summary>
        public RoboticCmdPoco CheckOpticalCmdStatus(RoboticCmdPoco roboticCmd);
        public void SendParameters(CameraParametersPoco param);
        public CameraParametersPoco GetParameters();

        /// <summary>
        /// Paired with StopAutoAdjustLedPositionSequence; progress is reported through
        /// NewValueAutoAdjustLedPosition.
        /// </summary>
        public RoboticCmdPoco LaunchAutoAdjustLedPosition(FlashLedsID led);
        public void StopAutoAdjustLedPositionSequence();
        /// <summary>
        /// Nullable result, so callers must handle the case where no position is returned.
        /// </summary>
        public float? GetAutoAdjustedLedPosition(FlashLedsID led);

        /// <summary>
        /// Paired with StopAutoAdjustLedCurrentSequence; progress is reported through
        /// NewValueAutoAdjustLedCurrent.
        /// </summary>
        public RoboticCmdPoco LaunchAutoAdjustLedCurrent(FlashLedsID led);
        public void StopAutoAdjustLedCurrentSequence();

        public double GetLedPowerMeasure(FlashLedsID LedId);
        public void SaveRatioImage(float ratio);
        public RatioImagePoco GetRatioImageParameter();
        public RatioImagePoco GetCalculatedRatioInfo();

        public void ExportOpticalParameters(StringPoco filename);
        public void ImportOpticalParameters(StringPoco filename);

        #endregion

        #region Events
        public event Action<CameraParametersPoco> ParametersSetChanged;
        public event Action<OpticalPoco> OnPropertyChanged;
        public event Action<ImagePoco> NewImageAvailable;
        public event Action CameraInfoVersionLoaded;
        public event Action<AutoAdjustLedPositionPoco> NewValueAutoAdjustLedPosition;
        public event Action<AutoAdjustLedCurrentPoco> NewValueAutoAdjustLedCurrent;

        /// <summary>
        /// raise when an exception occurs
        /// </summary>
        public event Action<ExceptionPoco> ExceptionOccured;


        #endregion
    }
}
