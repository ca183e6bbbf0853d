/*
 * FakeBoardPort implements ISerialPortCom in memory. Each Write records the frame and passes its
 * function code and data to a board function. The answer is queued, framed with its CRC, for
 * ReadByte, which throws TimeoutException once the queue is empty. SerialBoardTests resolve real
 * board, axis, IMF and pinch objects from the RoboticBoot registrations. They swap a board
 * driver's serial port for a FakeBoardPort, then check the frames sent and the results reported.
 */
using System.IO.Ports;
using CommonDataEnumTypes;
using GalvoTro.Injection.Containers.Implementation;
using Parameters.Interface;
using Parameters;
using Robotic;
using Robotic.BoardCommunication;
using Robotic.Com232;
using Robotic.IMF;
using Robotic.InputOutputSensors;
using Robotic.Robot;
using Robotic.RoboticCommand;
using Tests.InstrumentFeatures;
using Xunit;

namespace Tests.Robotic;

/// <summary>Serial port stand-in: answers each frame written with the frame the board function returns.</summary>
internal sealed class FakeBoardPort : ISerialPortCom
{
    /// <summary>
    /// Answer bytes not yet read.
    /// </summary>
    private readonly Queue<byte> _rx = new();
    private readonly Func<byte, byte[], byte[]> _board;
    public FakeBoardPort(Func<byte, byte[], byte[]> board) => _board = board;
    public List<byte[]> Sent { get; } = new();
    /// <summary>
    /// When set, the last CRC byte of each answer is flipped, so every answer fails its CRC check.
    /// </summary>
    public bool CorruptCrc { get; set; }

    /// <summary>
    /// Frame layout: '#', function code, data length, data, then the CRC16 of those bytes, high
    /// byte first; a 'K' frame with 6 data bytes is 11 bytes long.
    /// </summary>
    public static byte[] Frame(byte functionCode, byte[] data)
    {
        var frame = new List<byte> { (byte)'#', functionCode, (byte)data.Length };
        frame.AddRange(data);
        var crc = global::Utility.Crc.Crc16(frame.ToArray(), frame.Count);
        frame.Add((byte)(crc >> 8));
        frame.Add((byte)(crc & 0xFF));
        return frame.ToArray();
    }

    public void Write(byte[] buffer, int offset, int count)
    {
        var frame = buffer[offset..(offset + count)];
        Sent.Add(frame);
        // The range drops the 3 header bytes and the 2 CRC bytes to get the request data; the
        // answer reuses the request's function code.
        var answer = Frame(frame[1], _board(frame[1], frame[3..^2]));
        if (CorruptCrc) answer[^1] ^= 0xFF;
        foreach (var b in answer) _rx.Enqueue(b);
    }

    /// <summary>
    /// An empty queue throws TimeoutException, as SerialPort.ReadByte does when its read timeout
    /// passes.
    /// </summary>
    public int ReadByte() => _rx.Count > 0 ? _rx.Dequeue() : throw new TimeoutException();
    public bool IsOpen { get; private set; }
    public void Open() => IsOpen = true;
    public void Close() => IsOpen = false;
    /// <summary>
    /// Drops any unread answer bytes.
    /// </summary>
    public void DiscardInBuffer() => _rx.Clear();
    public int BytesToRead => _rx.Count;
    public string PortName { get; set; } = "";
    public int BaudRate { get; set; }
    public Parity Parity { get; set; }
    public int DataBits { get; set; }
    public StopBits StopBits { get; set; }
    public Handshake Handshake { get; set; }
    public int ReadTimeout { get; set; }
    public int WriteTimeout { get; set; }
    /// <summary>
    /// Handlers are ignored and the event is never raised, so answers are only read through
    /// ReadByte.
    /// </summary>
    public event SerialDataReceivedEventHandler? DataReceived { add { } remove { } }
}

public class SerialBoardTests
{
    [Fact]
    public void RelativeMoveIsSentToTheRobotBoardAndThePositionReadBack()
    {
        var container = new InjectionContainer();
        container.Register<IParametersManager, ParametersManager>();
        new RoboticBoot().Register(container);

        // Motor board: 'K' moves the motor, 'P' reports it (3 bytes), 'E' says idle and fault-free.
        int motor = 0;
        // Any code not handled here is answered with no data bytes.
        var port = new FakeBoardPort((code, data) => code switch
        {
            (byte)'K' => Move(ref motor, data),
            (byte)'P' => new byte[] { (byte)(motor >> 16), (byte)(motor >> 8), (byte)motor, 0, 0, 0, 0 },
            (byte)'E' => new byte[] { 0x7E, 0x02 },
            _ => Array.Empty<byte>(),
        });
        var board = container.Resolve<IBoardDriverFactory>().BoardDriver(ElectronicBoardID.RobotBoard);
        ((SerialBoard)((BoardDriver)board).SerialBoard).SerialPortCom = port;
        var axis = container.Resolve<IAxisDriverFactory>().AxisDriver(RoboticAxisID.RobotAxisY);
        // The axis must use this board, whose port is now the FakeBoardPort.
        axis.BoardDriver = board;

        var cmd = axis.RelativeMove(1000, 1, CallingMode.Blocking, throwException: true);

        Assert.True(cmd.IsTerminatedSuccessfully);
        var move = Assert.Single(port.Sent, f => f[1] == 'K');
        // 1000 steps are sent as four big-endian bytes, 0 0 0x03 0xE8, which Move decodes back to
        // 1000.
        Assert.Equal(FakeBoardPort.Frame((byte)'K', new byte[] { 0, 0, 0x03, 0xE8, 1, 1 }), move); // steps, direction, firmware axis Y
        // The motor started at 0 and direction 1 adds, so the 'P' answer reports 1000.
        Assert.Equal(1000, axis.GetPositionMicroStep().posMicroStep);
        Assert.Equal((byte)'x', port.Sent[0][1]); // the board is cleared when its port first opens
    }

    [Fact]
    public void ImfColourRefusedByTheBoardIsNotThrownWhenNoFaultHandlerListens()
    {
        var container = new InjectionContainer();
        container.Register<IParametersManager, ParametersManager>();
        new RoboticBoot().Register(container);

        // Every answer has a bad CRC, so each exchange on this board fails.
        var port = new FakeBoardPort((_, _) => Array.Empty<byte>()) { CorruptCrc = true };
        var board = container.Resolve<IBoardDriverFactory>().BoardDriver(ElectronicBoardID.IMFBoard);
        ((SerialBoard)((BoardDriver)board).SerialBoard).SerialPortCom = port;
        var imf = container.Resolve<IIMF>();
        imf.IMFBoardDriver = board;

        // The board refuses the colour, and with no fault handler listening the call must return
        // without throwing.
        imf.SetColor(ImfArea.Status, 0, 255, 0);

        Assert.Equal(3, port.Sent.Count(f => f[1] == 0x41)); // the colour frame, tried three times
    }

    [Fact]
    public void PinchOpenEndsWhenTheBoardReportsThePinchOpen()
    {
        var container = new InjectionContainer();
        container.Register<IParametersManager, ParametersManager>();
        new RoboticBoot().Register(container);
        // Input states: bit 0 clear is the pinch open.
        var port = new FakeBoardPort((code, _) => code == 0x51 ? new byte[] { 0x00 } : Array.Empty<byte>());
        var board = container.Resolve<IBoardDriverFactory>().BoardDriver(ElectronicBoardID.RobotBoard);
        ((SerialBoard)((BoardDriver)board).SerialBoard).SerialPortCom = port;
        // The pinch is built directly, with the board that answers the input-state request 0x51
        // assigned.
        var pinch = new Pinch(container.Resolve<IParametersManager>(), new RoboticCmdManager(), Fake.Of<IInputOutputSensors>()) { PinchSensorBoardDriver = board };

        // Open ends successfully because bit 0 reads clear; Close never sees the pinch closed, and
        // with throwException false it returns an unsuccessful command instead of throwing.
        Assert.True(pinch.MovePinch(PinchRequest.Open, CallingMode.Blocking, throwException: false).IsTerminatedSuccessfully);
        Assert.False(pinch.MovePinch(PinchRequest.Close, CallingMode.Blocking, throwException: false).IsTerminatedSuccessfully);
    }

    /// <summary>
    /// Decodes the first four data bytes as big-endian steps and adds them when data[4] is 1, else
    /// subtracts; the answer carries no data.
    /// </summary>
    private static byte[] Move(ref int motor, byte[] data)
    {
        int steps = (data[0] << 24) | (data[1] << 16) | (data[2] << 8) | data[3];
        motor += data[4] == 1 ? steps : -steps;
        return Array.Empty<byte>();
    }
}
