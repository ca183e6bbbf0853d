/*
 * This serial port abstraction matches System.IO.Ports.SerialPort member by member in name and
 * type. That lets either a wrapper around SerialPort or a test double stand behind it.
 */
using CommonException.Data;
using System.IO.Ports;

namespace Robotic.Com232
{
    public interface ISerialPortCom
    {
        bool IsOpen
        {
            get;
        }

        string PortName { get; set; }
        int BaudRate { get; set; }
        Parity Parity { get; set; }
        int DataBits { get; set; }
        StopBits StopBits { get; set; }
        Handshake Handshake { get; set; }
        int ReadTimeout { get; set; }
        int WriteTimeout { get; set; }
        int BytesToRead { get; }

        void Open();
        void Close();

        void DiscardInBuffer();

        /// <summary>
        /// Returns an int rather than a byte, just as SerialPort.ReadByte does.
        /// </summary>
        int ReadByte();

        void Write(byte[] buffer, int offset, int count);

        // event for when the serial port data available
        event System.IO.Ports.SerialDataReceivedEventHandler DataReceived;
    }
}
