/*
 * Drives the areas selected by ImfArea. It can set a steady color, blink between two colors, or
 * turn one area or everything off. Each method passes its arguments to the inherited ServerCall
 * and uses no reply.
 */
using CommonDataEnumTypes;
using CommunicationInterfaces;
using CommunicationPocos;
using GalvoTro.Communication.Grpc.Client;
using GalvoTro.Communication.Grpc.Shared;
using GalvoTro.Tracer;

namespace ServiceSoftware.Communication.Clients
{
    class ClientIMF : ClientModuleBase, IIMFCommunication
    {
        public ClientIMF(IClientProxy clientProxy) : base(clientProxy) { }

        public void SetColor(ImfArea areaID, ColorPoco color)
        {
            ServerCall(areaID, color);
        }

        public void SetBlink(ImfArea areaID, ColorPoco color1, ColorPoco color2, ushort delay1, ushort delay2)
        {
            // delay1 and delay2 are ushort, so each is limited to 0–65535 before it is sent.
            ServerCall(areaID, color1, color2, delay1, delay2);
        }

        public void TurnOffArea(ImfArea areaID)
        {
            ServerCall(areaID);
        }

        public void TurnOffIMF()
        {
            ServerCall();
        }
    }
}
