/*
 * Controls the loading module, including its initialization and moves of an NCT between loader
 * slots, Wa, the insert and outside. It also reads sensors, positions and barcodes, and saves,
 * imports or exports parameters. Each method forwards its arguments to the inherited ServerCall
 * and casts the reply. The RoboticCmdPoco type that the moves return is also the type
 * CheckLoadingCmdStatus sends and returns.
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
    class ClientLoadingModule : ClientModuleBase, ILoadingModuleCommunication
    {
        public event Action<LoadingPoco> OnPropertyChanged;

        public event Action<LoadingBarcodesPoco> DetectedBarcodes;

        public ClientLoadingModule(IClientProxy clientProxy) : base(clientProxy) { }

        public LoadingPoco GetProperties()
        {
            return (LoadingPoco)ServerCall();
        }

        public void LoadingModuleInitialize()
        {
            ServerCall();
        }

        public RoboticCmdPoco MoveNctFromLoaderToOutside(LoaderLocation slot, CallingMode mode, bool throwException)
        {
            // slot, mode and throwException are sent in this order; unlike MoveLedOnCamera in
            // ClientLedsBlock, throwException has no default, so every caller must pass it.
            return (RoboticCmdPoco)ServerCall(slot,mode,throwException);
        }

        public RoboticCmdPoco MoveNctFromSlotToWa(LoaderLocation slot, CallingMode mode, bool throwException)
        {
            return (RoboticCmdPoco)ServerCall(slot, mode, throwException);
        }

        public RoboticCmdPoco MoveNctFromWaToSlot(LoaderLocation slot, CallingMode mode, bool throwException)
        {
            return (RoboticCmdPoco)ServerCall(slot, mode, throwException);
        }

        public RoboticCmdPoco MoveNctFromInsertToLoader(LoaderLocation slot, CallingMode mode, bool checkNctInserted, bool throwException)
        {
            // checkNctInserted is the only extra flag among the moves and goes third, between mode
            // and throwException; with two adjacent bools, a swapped pair still compiles.
            return (RoboticCmdPoco)ServerCall(slot, mode, checkNctInserted, throwException);
        }

        public RoboticCmdPoco MoveNctFromInsertToOutside(LoaderLocation slot, CallingMode mode, bool throwException)
        {
            return (RoboticCmdPoco)ServerCall(slot, mode, throwException);
        }

        public LoadingPositionsPoco GetLoadingPositions()
        {
            return (LoadingPositionsPoco)ServerCall();
        }

        public LoadingSensorStatesPoco GetLoadingSensors()
        {
            return (LoadingSensorStatesPoco)ServerCall();
        }

        public LoadingBarcodesPoco ReadBarcodes()
        {
            return (LoadingBarcodesPoco)ServerCall();
        }

        public void SetupBCReaders()
        {
            ServerCall();
        }

        public void LoadingSaveLiftLocationInParameters(LiftLocation location)
        {
            // The three Save…InParameters methods each send one location enum of a different type,
            // so the compiler keeps lift, fork and basket values apart.
            ServerCall(location);
        }

        public void LoadingSaveForkLocationInParameters(ForkLocation location)
        {
            ServerCall(location);
        }

        public void LoadingSaveBasketLocationInParameters(BasketLocation location)
        {
            ServerCall(location);
        }
        
        public RoboticCmdPoco CheckLoadingCmdStatus(RoboticCmdPoco roboticCmdPoco)
        {
            return (RoboticCmdPoco)ServerCall(roboticCmdPoco);
        }

        public void ExportLoadingParameters(StringPoco stringPoco)
        {
            ServerCall(stringPoco);
        }

        public void ImportLoadingParameters(StringPoco stringPoco)
        {
            ServerCall(stringPoco);
        }
    }
}
