/*
 * A serial board link is started by its stored port name or by a name passed in, and is stopped
 * and fed with commands. Every one of these operations returns an ErrorCodesBoardDriverIndex and
 * passes an error message back as an out string.
 */
using CommonException.Data;
using System;

namespace Robotic.Com232
{
    /// <summary>
    /// Interface for the RoboticSerialPort
    /// </summary>
    public interface ISerialBoard
    {
        string BoardName { get; set; }
        string GetSerialPortName();
        void SetSerialPortName(string value);
        bool IsOpen { get; }

        /// <summary>
        /// Subscribers use this event to learn that the board link is open.
        /// </summary>
        event Action NotifySerialBoardOpen;

        ErrorCodesBoardDriverIndex Start(out string retMsgErr);
        ErrorCodesBoardDriverIndex Start(string serialPortName, out string retMsgErr);
        bool IsPortComAvailable();
        ErrorCodesBoardDriverIndex Stop(out string retMsgErr);

        ErrorCodesBoardDriverIndex SendCmdFull(byte[] fullMsgToSend, out string retErrMsg);
        /// <summary>
        /// Takes the function code separately from the data bytes, whereas SendCmdFull takes the
        /// whole message as one array.
        /// </summary>
        ErrorCodesBoardDriverIndex SendCmd(byte functionCode, byte[] dataToSend, out string retErrMsg);
        /// <summary>
        /// Takes a whole IBoardData record instead of raw bytes, unlike SendCmd and SendCmdFull.
        /// </summary>
        ErrorCodesBoardDriverIndex DoExchange(IBoardData BoardData, out string retErrMsg);
    }
}
