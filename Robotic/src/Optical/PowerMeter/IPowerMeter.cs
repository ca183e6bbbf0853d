/*
 * Contract for a disposable power meter that connects, reads its serial number and power, and sets
 * the wavelength.
 */
using System;

namespace Robotic.Optical.PowerMeter
{
    public interface   IPowerMeter: IDisposable
    {
        void Connect();
        void Disconnect();
        bool IsConnected();
        bool GetSerialNumber(System.Text.StringBuilder serialNumber);
        double ReadPower();
        void SetWaveLength(double waveLength);
    }
}
