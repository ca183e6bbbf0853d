/*
 * Adapts System.IO.Ports.SerialPort to the ISerialPortCom interface that SerialBoard uses, so the
 * board code reaches the port only through that interface and another implementation can be
 * assigned through SerialBoard.SerialPortCom.
 */
using System.IO.Ports;

namespace Robotic.Com232;

public class SerialPortCom : SerialPort, ISerialPortCom
{
    /// <summary>
    /// Explicit interface members, reachable only through an ISerialPortCom reference; each
    /// forwards straight to the SerialPort member of the same name.
    /// </summary>
    bool ISerialPortCom.IsOpen => base.IsOpen;
    string ISerialPortCom.PortName { get => base.PortName; set => base.PortName = value; }
    int ISerialPortCom.BaudRate { get => base.BaudRate; set => base.BaudRate = value; }
    Parity ISerialPortCom.Parity { get => base.Parity; set => base.Parity = value; }
    int ISerialPortCom.DataBits { get => base.DataBits; set => base.DataBits = value; }
    StopBits ISerialPortCom.StopBits { get => base.StopBits; set => base.StopBits = value; }
    Handshake ISerialPortCom.Handshake { get => base.Handshake; set => base.Handshake = value; }
    int ISerialPortCom.ReadTimeout { get => base.ReadTimeout; set => base.ReadTimeout = value; }
    int ISerialPortCom.WriteTimeout { get => base.WriteTimeout; set => base.WriteTimeout = value; }

    int ISerialPortCom.BytesToRead => base.BytesToRead;

    void ISerialPortCom.Open() => base.Open();

    void ISerialPortCom.Close() => base.Close();

    void ISerialPortCom.DiscardInBuffer() => base.DiscardInBuffer();

    int ISerialPortCom.ReadByte() => base.ReadByte();

    void ISerialPortCom.Write(byte[] buffer, int offset, int count) => base.Write(buffer, offset, count);

    /// <summary>
    /// Handlers added through the interface are attached to the underlying port's own event.
    /// </summary>
    event SerialDataReceivedEventHandler? ISerialPortCom.DataReceived
    {
        add => base.DataReceived += value;
        remove => base.DataReceived -= value;
    }
}
