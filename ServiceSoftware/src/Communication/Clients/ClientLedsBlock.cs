/*
 * Reads and adjusts the LED block: warm-up state, temperatures and their regulation, per-LED
 * position, gain and exposure, and the white LED. Each call's arguments go to the inherited
 * ServerCall, and the returned object is cast to the declared type. The per-LED methods take a
 * FlashLedsID, while the white-LED methods take none.
 */
using CommonDataEnumTypes;
using CommunicationInterfaces;
using CommunicationPocos;
using GalvoTro.Communication.Grpc.Client;
using GalvoTro.Communication.Grpc.Shared;
using GalvoTro.Tracer;
using System;

namespace ServiceSoftware.Communication.Clients
{
    class ClientLedsBlock : ClientModuleBase, ILedsBlockCommunication
    {
        public event Action WhiteLedSwitchOff;

        public ClientLedsBlock(IClientProxy clientProxy) : base(clientProxy) { }

        public bool GetWarmupState()
        {
            return (bool)ServerCall();
        }

        public LedsTempPoco ReadLedsTemperatures()
        {
            return (LedsTempPoco)ServerCall();
        }

        public void SetLedsTemperatureRegulation(bool regulated)
        {
            ServerCall(regulated);
        }

        public LedsFeaturesPoco GetLedsFeatures()
        {
            return (LedsFeaturesPoco)ServerCall();
        }

        public RoboticCmdPoco MoveLedOnCamera(FlashLedsID LedID, CallingMode Mode, bool throwException = false)
        {
            // throwException defaults to false, and the compiler fills in that default, so callers
            // that omit it still send three arguments with false last.
            return (RoboticCmdPoco)ServerCall(LedID, Mode, throwException);
        }

        public float GetLedPositionParameter(FlashLedsID LedID)
        {
            // The return casts here unbox to float, int and double respectively. Each succeeds
            // only if the reply is boxed as exactly that type; a boxed int returned for a double,
            // for example, throws InvalidCastException.
            return (float)ServerCall(LedID);
        }

        public int GetLedGainParameter(FlashLedsID LedID)
        {
            return (int)ServerCall(LedID);
        }

        public double GetLedExposureParameter(FlashLedsID LedID)
        {
            return (double)ServerCall(LedID);
        }

        public int GetWhiteLedGainParameter()
        {
            return (int)ServerCall();
        }

        public double GetWhiteLedExposureParameter()
        {
            return (double)ServerCall();
        }

        public void SaveCurrentLedPositionInParameters(FlashLedsID LedID)
        {
            ServerCall(LedID);
        }

        public void SaveLEDCurrentInParameters(FlashLedsID LedID, int current)
        {
            ServerCall(LedID, current);
        }

        public void ActivateDeactivateWhiteLed(bool on)
        {
            ServerCall(on);
        }
    }
}
