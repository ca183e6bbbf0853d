/*
 * Checks how SerialBoard builds a request frame and validates and parses the answer. FakeBoardPort
 * answers every frame with the fixed data bytes given to Board, framed with a correct CRC unless
 * CorruptCrc is set.
 */
using CommonException.Data;
using Robotic.BoardCommunication.Data;
using Robotic.Com232;
using Xunit;

namespace Tests.Robotic;

public class BoardFrameTests
{
    private static (SerialBoard, FakeBoardPort) Board(byte[] answer)
    {
        var port = new FakeBoardPort((_, _) => answer);
        return (new SerialBoard { SerialPortCom = port }, port);
    }

    [Fact]
    public void ReadAxisPositionFrameIsBuiltWithItsCrcAndTheAnswerParsed()
    {
        // A seven-byte answer: the first three bytes 0x01 0x02 0x03 give the step position
        // 0x010203, and the next four, 0xFFFFFFFE, read as a signed value give the encoder
        // position -2.
        var (board, port) = Board(new byte[] { 0x01, 0x02, 0x03, 0xFF, 0xFF, 0xFF, 0xFE });
        var data = new BData_P_ReadAxisPosition { sAxis = 2 };

        Assert.Equal(ErrorCodesBoardDriverIndex.NoError, board.DoExchange(data, out _));

        // The request frame carries function code 0x50 and the single data byte 2, the axis.
        Assert.Equal(FakeBoardPort.Frame(0x50, new byte[] { 2 }), port.Sent[0]);
        Assert.True(data.AnswerOk);
        Assert.Equal(0x010203, data.rPositionStep);
        Assert.Equal(-2, data.rPositionEncoder);
    }

    [Fact]
    public void AnswerWithBadCrcIsRefusedAfterThreeTries()
    {
        var (board, port) = Board(new byte[] { 0, 0, 1, 0, 0, 0, 1 });
        // The last CRC byte of every answer is flipped, so each retry fails too and the board
        // sends the frame three times.
        port.CorruptCrc = true;
        var data = new BData_P_ReadAxisPosition();

        Assert.Equal(ErrorCodesBoardDriverIndex.WrongCrcAnswer, board.DoExchange(data, out var message));

        Assert.Equal(3, port.Sent.Count);
        Assert.False(data.AnswerOk);
        Assert.Equal(ErrorCodesBoardDriverIndex.WrongCrcAnswer, data.ErrCode);
        Assert.Contains("Wrong CRC", message);
        // The rejected answer is not parsed, so the position keeps its default of 0.
        Assert.Equal(0, data.rPositionStep);
    }

    [Fact]
    public void AnswerTooShortForTheFrameIsALengthError()
    {
        // Three data bytes with a valid CRC, where the position answer needs seven, so the length
        // check rejects it.
        var (board, _) = Board(new byte[] { 0, 0, 1 });
        var data = new BData_P_ReadAxisPosition();

        Assert.Equal(ErrorCodesBoardDriverIndex.AnswerInsufficientDataLength, board.DoExchange(data, out _));

        Assert.Equal(ErrorCodesBoardDriverIndex.AnswerInsufficientDataLength, data.ErrCode);
        Assert.Equal(0, data.rPositionStep);
    }
}
