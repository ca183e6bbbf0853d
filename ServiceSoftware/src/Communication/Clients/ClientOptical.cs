/*
 * Operates the camera side of the instrument: video stream and photo capture with a chosen LED and
 * current, and camera parameters. It also runs automatic LED position and current adjustment
 * sequences and handles ratio images, LED power and parameter import and export. Each method
 * forwards its arguments to the inherited ServerCall and casts any reply to its declared type. The
 * Launch methods return a RoboticCmdPoco, the same type CheckOpticalCmdStatus takes and returns.
 * Each adjustment sequence has its own Stop method, which sends no arguments.
 */
using CommonDataEnumTypes;
using CommunicationInterfaces;
using CommunicationPocos;
using GalvoTro.Communication.Grpc.Client;
using GalvoTro.Communication.Grpc.Shared;
using System;

namespace ServiceSoftware.Communication.Clients
{
    class ClientOptical : ClientModuleBase, IOpticalCommunication
    {
        public event Action<OpticalPoco> OnPropertyChanged;

        public event Action<ImagePoco> NewImageAvailable;

        public event Action CameraInfoVersionLoaded;

        public event Action<CameraParametersPoco> ParametersSetChanged;

        public event Action<AutoAdjustLedPositionPoco> NewValueAutoAdjustLedPosition;

        public event Action<AutoAdjustLedCurrentPoco> NewValueAutoAdjustLedCurrent;

        public event Action<ExceptionPoco> ExceptionOccured;

        public ClientOptical(IClientProxy clientProxy) : base(clientProxy) { }

        public void StopVideoStream()
        {
            ServerCall();
        }

        public void StartVideoStream(int currentInLed, int selectedLed)
        {
            // currentInLed comes before selectedLed here and in TakePhoto; both are int, so
            // swapped values would still compile.
            ServerCall(currentInLed, selectedLed);
        }

        public OpticalPoco GetProperties()
        {
            return (OpticalPoco)ServerCall();
        }

        public void OpticalModuleInitialize()
        {
            ServerCall();
        }

        public void TakePhoto(int currentInLed, int selectedLed)
        {
            ServerCall(currentInLed, selectedLed);
        }

        public RoboticCmdPoco CheckOpticalCmdStatus(RoboticCmdPoco roboticCmdPoco)
        {
            return (RoboticCmdPoco)ServerCall(roboticCmdPoco);
        }

        public void SendParameters(CameraParametersPoco param)
        {
            ServerCall(param);
        }

        public CameraParametersPoco GetParameters()
        {
            return (CameraParametersPoco)ServerCall();
        }

        public RoboticCmdPoco LaunchAutoAdjustLedPosition(FlashLedsID led)
        {
            return (RoboticCmdPoco)ServerCall(led);
        }

        public float? GetAutoAdjustedLedPosition(FlashLedsID led)
        {
            // Casting to float? yields null when the reply is null, so, unlike the plain value
            // casts elsewhere, a missing value does not throw; a boxed value of another type, such
            // as double, still throws InvalidCastException.
            return (float?)ServerCall(led);
        }

        public void StopAutoAdjustLedPositionSequence()
        {
            ServerCall();
        }

        public RoboticCmdPoco LaunchAutoAdjustLedCurrent(FlashLedsID led)
        {
            return (RoboticCmdPoco)ServerCall(led);
        }

        public void StopAutoAdjustLedCurrentSequence()
        {
            ServerCall();
        }

        public void SaveRatioImage(float ratio)
        {
            ServerCall(ratio);
        }

        public RatioImagePoco GetRatioImageParameter()
        {
            return (RatioImagePoco)ServerCall();
        }

        public RatioImagePoco GetCalculatedRatioInfo()
        {
            return (RatioImagePoco)ServerCall();
        }

        public double GetLedPowerMeasure(FlashLedsID LedId)
        {
            return (double)ServerCall(LedId);
        }

        public void ExportOpticalParameters(StringPoco filename)
        {
            ServerCall(filename);
        }

        public void ImportOpticalParameters(StringPoco filename)
        {
            ServerCall(filename);
        }
    }
}
