/*
 * Offers two board-level requests, reading an electronic board's properties and starting its
 * firmware download, by passing the ElectronicBoardID to the inherited ServerCall and casting the
 * returned object. Because both casts are reference conversions, a null reply becomes a null poco
 * rather than an error.
 */
using CommonDataEnumTypes;
using CommunicationInterfaces;
using CommunicationPocos;
using GalvoTro.Communication.Grpc.Client;
using GalvoTro.Communication.Grpc.Shared;
using GalvoTro.Tracer;

namespace ServiceSoftware.Communication.Clients
{
    class ClientBoardDriver : ClientModuleBase, IBoardDriverCommunication
    {
        public ClientBoardDriver(IClientProxy clientProxy) : base(clientProxy) { }

        public ElecBoardPropertiesPoco GetProperties(ElectronicBoardID Board)
        {
            return  (ElecBoardPropertiesPoco)ServerCall(Board);
        }

        public RoboticCmdPoco LaunchDownloadFirmware(ElectronicBoardID Board)
        {
            return (RoboticCmdPoco)ServerCall(Board);
        }
    }
}
