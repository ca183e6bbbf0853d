/*
 * Exposes motion commands and status queries for a robotic axis as plain method calls. Each method
 * passes its arguments unchanged to the inherited ServerCall and casts the object it returns to
 * the method's declared type. The class keeps no state of its own: the IClientProxy given to the
 * constructor goes to ClientModuleBase. Every method puts the RoboticAxisID first in the argument
 * list it sends.
 */
using CommonDataEnumTypes;
using CommunicationPocos;
using GalvoTro.Communication.Grpc.Client;
using GalvoTro.Communication.Grpc.Shared;
using GalvoTro.Tracer;

namespace ServiceSoftware.Communication.Clients
{
    class ClientAxisDriver : ClientModuleBase, CommunicationInterfaces.IAxisDriverCommunication
    {
        public ClientAxisDriver(IClientProxy clientProxy) 
            : base(clientProxy) { }

        public RoboticCmdPoco AbsoluteMove(RoboticAxisID Axis, uint AbsPos, CallingMode Mode)
        {
            return (RoboticCmdPoco)ServerCall(Axis, AbsPos, Mode);
        }

        public RoboticCmdPoco AbsoluteMoveMm(RoboticAxisID Axis, float AbsPosMm, CallingMode Mode)
        {
            return (RoboticCmdPoco)ServerCall(Axis, AbsPosMm, Mode);
        }

        public RoboticCmdPoco RelativeMove(RoboticAxisID Axis, uint Pos, byte Direction, CallingMode Mode)
        {
            return (RoboticCmdPoco)ServerCall(Axis, Pos, Direction, Mode);
        }

        public RoboticCmdPoco RelativeMoveMm(RoboticAxisID Axis, float PosMm, byte Direction, CallingMode Mode)
        {
            return (RoboticCmdPoco)ServerCall(Axis, PosMm, Direction, Mode);
        }

        public RoboticCmdPoco HomeSearch(RoboticAxisID Axis, CallingMode Mode)
        {
            // HomeSearch and GoHomePosition send the same argument list (Axis, Mode), so nothing
            // in these calls tells the two requests apart; that is left to ClientModuleBase.
            return (RoboticCmdPoco)ServerCall(Axis, Mode);
        }

        public RoboticCmdPoco GoHomePosition(RoboticAxisID Axis, CallingMode Mode)
        {
            return (RoboticCmdPoco)ServerCall(Axis, Mode);
        }

        public void FreeWheel(RoboticAxisID Axis)
        {
            ServerCall(Axis);
        }

        public void SoftStopAndHold(RoboticAxisID Axis)
        {
            ServerCall(Axis);
        }

        public bool IsFreeWheel(RoboticAxisID Axis)
        {
            // Casting object to bool unboxes, so a null reply throws NullReferenceException and a
            // reply of any other type throws InvalidCastException rather than being converted.
            return (bool)ServerCall(Axis);
        }

        public bool IsPositionOK(RoboticAxisID Axis)
        {
            return (bool)ServerCall(Axis);
        }

        public bool HomeSensorActive(RoboticAxisID Axis)
        {
            return (bool)ServerCall(Axis);
        }

        public float GetPositionMm(RoboticAxisID Axis)
        {
            return (float)ServerCall(Axis);
        }

        public void SetMPS(RoboticAxisID Axis, MovementSet MPS)
        {
            ServerCall(Axis, MPS);
        }
    }
}
