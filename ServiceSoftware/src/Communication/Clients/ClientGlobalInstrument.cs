/*
 * Gathers instrument-wide operations behind one client: thermocycling, focus and flat-field
 * sequences, ratio measurement, controller and mode control, serial number, license, shutdown and
 * door handling. Each method forwards its arguments to the inherited ServerCall and casts any
 * reply to its declared type. The Launch methods return a RoboticCmdPoco, while the matching Stop
 * methods send nothing and return nothing. The class holds only its events; the IClientProxy
 * passed in goes to ClientModuleBase.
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
    public class ClientGlobalInstrument : ClientModuleBase, IGlobalInstrumentCommunication
    {
        public event Action<RoboticPoco> OnPropertyChanged;

        public event Action<InstrumentPoco> InstrumentStateChanged;

        public event Action<InstrumentPoco> InstrumentModeChanged;

        public event Action<InstrumentPoco> ShutdownStateChanged;

        public event Action<InstrumentPoco> SerialNumberChanged;

        public event Action<RoboticPoco> ThermocyclingStatusChanged;

        public event Action<ExceptionPoco> ExceptionOccured;

        public event Action<ZFocusPoco> NewFocusPointCalculated;

        public ClientGlobalInstrument(IClientProxy clientProxy) : base(clientProxy) { }

        public void StartThermoCycleService(RoboticPoco roboticPoco)
        {
            ServerCall(roboticPoco);
        }

        public void StopThermoCycle(RoboticPoco roboticPoco)
        {
            ServerCall(roboticPoco);
        }

        public RoboticCmdPoco LaunchTestZFocus(int currentLed, int selectedLed)
        {
            // The two LED numbers go in the order currentLed, then selectedLed; both are int, so
            // swapped arguments would still compile.
            return (RoboticCmdPoco)ServerCall(currentLed,selectedLed);
        }

        public void StopFocusSequence()
        {
            ServerCall();
        }

        public RoboticCmdPoco LaunchAdjustZFocus()
        {
            return (RoboticCmdPoco)ServerCall();
        }

        public RoboticCmdPoco LaunchFlatFieldCalibration(int selectedLed)
        {
            return (RoboticCmdPoco)ServerCall(selectedLed);
        }

        public LicensePoco GetLicenseInfo()
        {
            return (LicensePoco)ServerCall();
        }
        public void StopFlatFieldSequence()
        {
            ServerCall();
        }

        public event Action<FlatFieldCalibrationProgressPoco> FlatFieldCalibrationProgress;
        public event Action<FlatFieldNewCorrectionPoco> FlatFieldNewCorrection;

        public RoboticCmdPoco LaunchRatioMeasurement()
        {
            return (RoboticCmdPoco)ServerCall();
        }

        public TCProgramsProgressPoco GetAmplificationProgress()
        {
            return (TCProgramsProgressPoco)ServerCall();
        }

        public void RestartController()
        {
            // RestartController, StopController, SwitchInstrumentMode, InitializeAllModules,
            // StartAll and StopAll all send an empty argument list and discard any reply.
            ServerCall();
        }

        public void StopController()
        {
            ServerCall();
        }

        public void SwitchInstrumentMode()
        {
            ServerCall();
        }

        public void InitializeAllModules()
        {
            ServerCall();
        }

        public void StartAll()
        {
            ServerCall();
        }
        public void StopAll()
        {
            ServerCall();
        }

        public InstrumentMode InstrumentMode()
        {
            // Casting object to an enum type unboxes, so a null reply throws
            // NullReferenceException instead of returning a default mode.
            return (InstrumentMode)ServerCall();
        }

        public InstrumentState InstrumentState()
        {
            return (InstrumentState)ServerCall();
        }

        public ShutdownState ShutdownState()
        {
            return (ShutdownState)ServerCall();
        }

        public string GetSerialNumber()
        {
            // The string cast is a reference conversion, so a null reply reaches the caller as
            // null instead of throwing.
            return (string)ServerCall();
        }

        public void SetSerialNumber(InstrumentPoco instrumentPoco)
        {
            ServerCall(instrumentPoco);
        }

        public void SetDisabledThermocycler(InstrumentPoco instrumentPoco)
        {
            ServerCall(instrumentPoco);
        }

        public InstrumentPoco GetDisabledThermocycler()
        {
            return (InstrumentPoco)ServerCall();
        }

        public void PrepareShutdown(bool openDoor)
        {
            // PrepareShutdown sends the door choice as a single bool, while OpenDoor below sends
            // no arguments.
            ServerCall(openDoor);
        }

        public void OpenDoor()
        {
            ServerCall();
        }

        public DoorPoco GetDoorProperties()
        {
            return (DoorPoco)ServerCall();
        }
    }
}
