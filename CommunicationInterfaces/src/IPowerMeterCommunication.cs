using CommonDataEnumTypes;

namespace CommunicationInterfaces
{
    /// <summary>
    /// Contract for the power meter. It does not extend ICommunicationModule; ConnectPowerMeter is
    /// expected to be called before SetWaveLength or ReadPower.
    /// </summary>
    public interface IPowerMeterCommunication
    {
        /// <summary>
        /// Connect the powerMeter device driver
        /// </summary>
        public void ConnectPowerMeter();

        /// <summary>
        /// Disconnect the powerMeter device driver
        /// </summary>
        public void DisconnectPowerMeter();

        /// <summary>
        /// Check if Power meter is correctly connected
        /// </summary>
        public bool IsConnected();

        /// <summary>
        /// Save the correction wave length in the Power meter device
        /// </summary>
        public void SetWaveLength(double waveLength);

        /// <summary>
        /// Read the power measurement from powerMeter
        /// </summary>
        public double ReadPower();
    }
}
