using CommonData.Data;
using Robotic.Optical.Wrappers;
using static Robotic.Optical.Wrappers.CynoveType;
using System.Diagnostics;

namespace Robotic.Optical
{
    /// <summary>
    /// Camera function for the features.
    /// This one is must used by application module only.
    /// </summary>
    /// <remarks>
    /// No res function deson ot not open or close the camera
    /// </remarks>
    public interface IFeaturesCamera
    {
        /// <summary>
        /// Image command received event
        /// </summary>
        event ImageCapturedHandler OnImageCaptured;


        /// <summary>
        /// Camera initialization method
        /// </summary>
        /// <param name="selectedCameraStruct">value of tim selected </param>
        /// <returns> True is initialization OK, false instead</returns>
        bool Initialize(SelectedCameraStruct selectedCameraStruct);

        /// <summary>
        /// Camera closing (need for video function and dedicated features as Mire and ratio measurement ...
        /// </summary>
        public void CloseCamera();

        /// <summary>
        /// Trigger Image on latest capture camera img is aquired from Camera in continous mode
        /// </summary>
        public void TriggerImage();

        /// <summary>
        /// Load image parameters from file
        /// </summary>
        void LoadImageParameters();

        /// <summary>
        /// Set Camera in trigger Mode
        /// </summary>
       void SetCameraInTriggerMode();

        /// <summary>
        /// Wait for available image from camera driver related to Led id aand channel defined oin data transfered before
        /// </summary>
        /// <returns></returns>
        RawImage<byte> WaitForImage(Stopwatch captureDuration);
    }
}
