/*
 * Exposes camera feature operations by running each CynoveAPI call inside
 * ICameraBoardDriver.ExecuteBoardCommand_Camera, tagged with this class's name, and tracing entry
 * and failures. Most methods return the driver's result. InitCamera, SelectCamera, the two video
 * stream methods and VideoGetNumberOfSupportedResolution discard it and always return true. Out
 * and ref parameters cannot be captured by a lambda, so each method fills a local inside the
 * action and copies it to the caller afterwards.
 */
using System;
using System.Diagnostics;

namespace Robotic.Optical.Wrappers
{
    internal class FeaturesWrapper : IFeaturesWrapper
    {
        /// <summary>
        /// Every native call made by this class goes through this driver.
        /// </summary>
        private readonly ICameraBoardDriver _cameraBoard;

        public FeaturesWrapper(ICameraBoardDriver cameraBoard)
        {
            _cameraBoard = cameraBoard;
        }

        /// <summary>
        /// The result is whatever the board driver returns for the action.
        /// </summary>
        private bool ExecuteCameraAction(Func<bool> cameraAction)
        {
            return _cameraBoard.ExecuteBoardCommand_Camera(nameof(FeaturesWrapper), cameraAction);
        }

        public bool InitCamera(out int numberOfCamsDetected)
        {
            // This call sets Cynove library internal variable
            Trace.TraceInformation("FeaturesWrapper - CynoveAPI: Init");
            // A local is needed because the out parameter cannot be captured; it stays 0 if the
            // action does not run.
            int nbCams = 0;
            ExecuteCameraAction(() => CynoveAPI.Init(out nbCams));               
            numberOfCamsDetected = nbCams;
            // Returns true whatever Init reported.
            return true;
        }

        public bool Destroy()
        {
            Trace.TraceInformation("FeaturesWrapper - CynoveAPI.Destroy");
            bool Functioningcorrectly = ExecuteCameraAction(() => CynoveAPI.Destroy());
            if (!Functioningcorrectly)
            {
                Trace.TraceInformation("FeaturesWrapper - CynoveAPI.Destroy - Error");
            }
            return Functioningcorrectly;
        }

        public bool DestroyDisplayWindow()
        {
            Trace.TraceInformation("FeaturesWrapper - CynoveAPI.DestroyDisplayWindow");

            bool Functioningcorrectly = ExecuteCameraAction(() => CynoveAPI.DestroyDisplayWindow());
            if (!Functioningcorrectly)
            {
                Trace.TraceInformation("FeaturesWrapper - CynoveAPI.DestroyDisplayWindow - Error");
            }
            return Functioningcorrectly;
        }

        public bool SelectCamera(int numberOfSelectedCamera)
        {
            // Tell the board to use the selectecd camera among all detected cameras
            Trace.TraceInformation("FeaturesWrapper - CynoveAPI.SelectCamera");
            // The selection result is discarded and true is returned.
            ExecuteCameraAction(() => CynoveAPI.CYNOVE_SelectCamera(numberOfSelectedCamera));
            return true;
        }

        public bool IsNewImageAvailable()
        {
            // Availability is the success flag of GetNewImageWithoutProcessing, and a false is
            // traced as an error.
            bool Functioningcorrectly = ExecuteCameraAction(() => CynoveAPI.GetNewImageWithoutProcessing());
            if (!Functioningcorrectly)
            {
                Trace.TraceInformation("FeaturesWrapper - CynoveAPI.IsNewImageAvailable - Error");
            }
            return Functioningcorrectly;
        }

        public bool StartVideoStream()
        {
            Trace.TraceInformation("FeaturesWrapper - CynoveAPI.StartVideoStream");
            // VideoPreview returns void, so the lambda supplies true to fit Func<bool>.
            ExecuteCameraAction(() => { CynoveAPI.VideoPreview(1); return true; }); // 1 is true
            return true;
        }

        public bool StopVideoStream()
        {
            Trace.TraceInformation("FeaturesWrapper - CynoveAPI.StopVideoStream");
            ExecuteCameraAction(() => { CynoveAPI.VideoPreview(0); return true; }); //0 is false
            return true;
        }

        public bool SaveImageToFile(string filename, ref long buffer_length)
        {
            Trace.TraceInformation("FeaturesWrapper - CynoveAPI.SaveImageToFile");
            // The native call receives a null buffer and a length of 0; the value the caller
            // passes in buffer_length is not used, only overwritten.
            byte[] pBuffer = null;
            long bufferL = 0;

            bool Functioningcorrectly = ExecuteCameraAction(() => CynoveAPI.SaveImageToBMP(filename, pBuffer, ref bufferL));
            buffer_length = bufferL;
            if (!Functioningcorrectly)
            {
                Trace.TraceInformation("FeaturesWrapper - CynoveAPI.SaveImageToFile - Error");
            }
            return Functioningcorrectly;
        }

        public bool InitDisplayWindow(ref CynoveType.SelectedCameraStruct pStructCamera)
        {
            Trace.TraceInformation("FeaturesWrapper - CynoveAPI.InitDisplayWindow");
            // A copy is taken because a ref parameter cannot be captured; anything the native call
            // writes into pCam is not copied back to pStructCamera.
            CynoveType.SelectedCameraStruct pCam = pStructCamera;

            // Passes zero parent window and rectangle pointers, message 0 and DisplayMode 1, all
            // fixed.
            bool Functioningcorrectly = ExecuteCameraAction(() => CynoveAPI.InitDisplayWindow(IntPtr.Zero, IntPtr.Zero, ref pCam, 0, 1));
            if (!Functioningcorrectly)
            {
                Trace.TraceInformation("FeaturesWrapper - CynoveAPI.InitDisplayWindow - Error");
            }
            return Functioningcorrectly;
        }

        public bool SetResolution(int res)
        {
            Trace.TraceInformation("FeaturesWrapper - CynoveAPI.SetResolution");

            bool Functioningcorrectly = ExecuteCameraAction(() => CynoveAPI.VideoSetResolution(res));
            if (!Functioningcorrectly)
            {
                Trace.TraceInformation("FeaturesWrapper - CynoveAPI.SetResolution - Error");
            }
            return Functioningcorrectly;
        }

        public bool VideoGetNumberOfSupportedResolution(out int nbSupportedRes)
        {
            Trace.TraceInformation("FeaturesWrapper - CynoveAPI.VideoGetNumberOfSupportedResolution");
            int numberRes = 0;
            // The count comes from the int return value, and the method returns true regardless.
            ExecuteCameraAction(() => { numberRes = CynoveAPI.VideoGetNumberOfSupportedResolution(); return true; });
            nbSupportedRes = numberRes;
            return true;
        }

        public bool GetResolution(int nResolution, ref int nWidth, ref int nHeight)
        {
            Trace.TraceInformation("FeaturesWrapper - CynoveAPI.GetResolution");
            int width = 0;
            int height = 0;
            // Width and height are copied back even on failure, giving the caller 0 unless the
            // native side wrote them.
            bool Functioningcorrectly = ExecuteCameraAction(() => CynoveAPI.VideoGetResolution(nResolution, ref width, ref height));
            nWidth = width;
            nHeight = height;
            if (!Functioningcorrectly)
            {
                Trace.TraceInformation("FeaturesWrapper - CynoveAPI.GetResolution - Error");
            }
            return Functioningcorrectly;
        }

        public bool GetNewImage(byte[] pData, ref long pSize)
        {
            Trace.TraceInformation("FeaturesWrapper - CynoveAPI.GetNewImage");
            long size = 0;
            // The array reference can be captured directly, so only the size needs a local; the
            // native call always starts with size 0, whatever the caller passed in pSize.
            bool Functioningcorrectly = ExecuteCameraAction(() => CynoveAPI.GetNewImage(pData, ref size));
            pSize = size;
            if (!Functioningcorrectly)
            {
                Trace.TraceInformation("FeaturesWrapper - CynoveAPI.GetNewImage - Error");
            }
            return Functioningcorrectly;
        }

        public bool SetSensorMode(int Mode)
        {
            Trace.TraceInformation("FeaturesWrapper - CynoveAPI.SetSensorMode", "Sensor state : '" + Enum.GetName(typeof(SensorMode), Mode) + "'");

            // The mode is forwarded as a raw int with no range check.
            bool Functioningcorrectly = ExecuteCameraAction(() => CynoveAPI.CYNOVE_SetSensorMode(Mode));
            if (!Functioningcorrectly)
            {
                Trace.TraceInformation("FeaturesWrapper - CynoveAPI.SetSensorMode - Error");
            }
            return Functioningcorrectly;
        }

        /// <summary>
        /// Passing trace as false suppresses the state trace line, while a failure is still traced.
        /// </summary>
        public bool GetSensorMode(ref int Mode, bool trace = true)
        {
            int m = 0;
            bool Functioningcorrectly = ExecuteCameraAction(() => CynoveAPI.CYNOVE_GetSensorMode(ref m));
            Mode = m;

            if (trace)
            {
                Trace.TraceInformation("FeaturesWrapper - CynoveAPI.GetSensorMode", "Sensor state : '" + Enum.GetName(typeof(SensorMode), Mode) + "'");
            }

            if (!Functioningcorrectly)
            {
                Trace.TraceInformation("FeaturesWrapper - CynoveAPI.GetSensorMode - Error");
            }
            return Functioningcorrectly;
        }

        public bool TriggerImage()
        {
            Trace.TraceInformation("FeaturesWrapper - CynoveAPI.TriggerImage");

            // Tracing happens on entry and on failure; the trigger result is returned unchanged.
            bool Functioningcorrectly = ExecuteCameraAction(() => CynoveAPI.CYNOVE_Trigger());
            if (!Functioningcorrectly)
            {
                Trace.TraceInformation("FeaturesWrapper - CynoveAPI.TriggerImage - Error");
            }
            return Functioningcorrectly;
        }

        public bool SaveImageToTIFF(string filename, byte[] buffer, ref long buffer_length, bool normalized)
        {
            // As with SaveImageToFile, the incoming buffer_length is ignored and the length starts
            // at 0.
            long length = 0;
            bool Functioningcorrectly = ExecuteCameraAction(() => CynoveAPI.SaveImageToTIFF(filename, buffer, ref length, normalized));
            buffer_length = length;
            if (!Functioningcorrectly)
            {
                Trace.TraceInformation("FeaturesWrapper - CynoveAPI.SaveImageToTIFF - Error");
            }
            return Functioningcorrectly;
        }

        public bool StoreImage()
        {
            // Always stores under number 0.
            bool Functioningcorrectly = ExecuteCameraAction(() => CynoveAPI.StoreImage(0));
            if (!Functioningcorrectly)
            {
                Trace.TraceInformation("FeaturesWrapper - CynoveAPI.StoreImage - Error");
            }
            return Functioningcorrectly;
        }

        public bool SetMirrorAndRotation(int rotationAngle, bool horizontalMiror, bool verticalMiror)
        {
            // Convert.ToInt32 maps true to 1 and false to 0 for the native int flags.
            bool Functioningcorrectly = ExecuteCameraAction(() => CynoveAPI.PostProcessingSetOrientation(rotationAngle, Convert.ToInt32(horizontalMiror), Convert.ToInt32(verticalMiror)));
            if (!Functioningcorrectly)
            {
                Trace.TraceInformation("FeaturesWrapper - CynoveAPI.SetMirrorAndRotation - Error");
            }
            return Functioningcorrectly;
        }
    }
}
