/*
 * Forwards power-meter requests from clients to the injected meter and keeps no state of its own
 * beyond that reference.
 */
using CommunicationInterfaces;
using GalvoTro.Communication.Grpc.Server;
using Robotic.Optical.PowerMeter;

namespace Robotic.Communication
{
    internal class ServerPowerMeter : ServerModuleBase, IPowerMeterCommunication
    {
        private readonly IPowerMeter _powerMeter;

        public ServerPowerMeter(IPowerMeter powerMeter, IServerProxy serverProxy)
            : base(serverProxy)
        {
            _powerMeter = powerMeter;
        }

        /// <summary>
        /// When no meter was supplied, connecting, disconnecting and setting the wavelength do
        /// nothing, because of the null-conditional calls.
        /// </summary>
        public void ConnectPowerMeter()
        {
            _powerMeter?.Connect();
        }
        public void DisconnectPowerMeter()
        {
            _powerMeter?.Disconnect();
        }

        public bool IsConnected()
        {
            return _powerMeter.IsConnected();
        }

        public double ReadPower()
        {
            return _powerMeter.ReadPower();
        }

        public void SetWaveLength(double waveLength)
        {
            _powerMeter?.SetWaveLength(waveLength);
        }
    }
}
