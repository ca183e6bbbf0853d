/*
 * Connects and disconnects a power meter, checks the connection, reads power and sets the
 * wavelength, each through the inherited ServerCall. IsConnected and ReadPower unbox the reply, so
 * a null or differently typed reply throws.
 */
using CommunicationInterfaces;
using GalvoTro.Communication.Grpc.Client;

namespace ServiceSoftware.Communication.Clients
{
    class ClientPowerMeter : ClientModuleBase, IPowerMeterCommunication
    {
        public ClientPowerMeter(IClientProxy clientProxy) : base(clientProxy) { }

        public void ConnectPowerMeter()
        {
            ServerCall();
        }

        public void DisconnectPowerMeter()
        {
            ServerCall();
        }

        public bool IsConnected()
        {
            return (bool)ServerCall();
        }

        public double ReadPower()
        {
            return (double)ServerCall();
        }

        public void SetWaveLength(double waveLength)
        {
            ServerCall(waveLength);
        }
    }
}
