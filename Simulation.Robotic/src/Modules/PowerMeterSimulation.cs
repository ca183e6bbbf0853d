/*
 * Wraps a real power meter so that each call either goes to the wrapped device or, when
 * IsSimulated is true, is answered from local state. The simulated path keeps a connected flag and
 * a random serial suffix set by Connect. ReadPower and SetWaveLength connect on demand, so they
 * work without a prior Connect, while GetSerialNumber returns false until connected.
 */
using Simulation.Base;
using Simulation.Base.Interfaces;
using Robotic.Optical.PowerMeter;
using System;
using System.Text;

namespace Simulation.Robotic.Modules
{
    public class PowerMeterSimulation : SimulationDecoratorBase, IPowerMeter, IDisposable
    {
        private readonly IPowerMeter _powerMeter;
        private bool _connected;
        System.Random rd = new System.Random();
        private string _serialNumber = "";

        public PowerMeterSimulation(ISimulationInvoker invoker, IPowerMeter powerMeter)
            : base(invoker)
        {
            _powerMeter = powerMeter;
        }

        public bool IsConnected()
        {
            if (!IsSimulated())
                return _powerMeter.IsConnected();

            return _connected;
        }

        public void Connect()
        {
            if (!IsSimulated())
            {
                _powerMeter.Connect();
                return;
            }
            // Next(1000) yields 0 to 999, so the serial becomes, for example, "Simulated TPM -
            // 417"; each reconnect picks a new value.
            _serialNumber = rd.Next(1000).ToString();
            _connected = true;
        }

        public void Disconnect()
        {
            if (!IsSimulated())
            {
                _powerMeter.Disconnect();
                return;
            }
            _connected = false;
        }

        public void Dispose()
        {
            // In simulation nothing is released; the wrapped device is disposed only on the real
            // path.
            if (!IsSimulated())
            {
                _powerMeter.Dispose();
            }
        }

        public bool GetSerialNumber(StringBuilder serialNumber)
        {
            if (!IsSimulated())
                return _powerMeter.GetSerialNumber(serialNumber);

            if (IsConnected())
            {
                serialNumber.Append("Simulated TPM - " + _serialNumber);
                return true;
            }
            return false;
        }

        public double ReadPower()
        {
            if (!IsSimulated())
                return _powerMeter.ReadPower();

            if(!_connected)
            {
                Connect();
            }

            // NextDouble is in [0, 1), so 0.4567 becomes 45.67 and rounds to 45.7; rounding can
            // reach 100.0.
            return Math.Round(rd.NextDouble() * 100, 1);
        }

        public void SetWaveLength(double waveLength)
        {
            if (!IsSimulated())
            {
                _powerMeter.SetWaveLength(waveLength);
                return;
            }

            // The wavelength is ignored here; the only simulated effect is connecting.
            if(!_connected)
            {
                Connect();
            }
        }

        public bool IsSimulated()
        {
            // The default lambda yields false and the Reference0 entry yields true; the base
            // class's SimulateMethod chooses between them.
            return SimulateMethod(() => false,
                    (SimulationReference.Reference0, () => true));
        }
    }
}
