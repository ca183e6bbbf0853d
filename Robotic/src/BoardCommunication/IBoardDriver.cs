using System;
using CommonData.EnumTypes;
using CommonDataEnumTypes;
using CommonException.Data;
using Robotic.Com232;

namespace Robotic.BoardCommunication
{

    /// <summary>
    /// Encapsulate a command to an electronic board and handle firmware version for each board
    /// </summary>
    public interface IBoardDriver
    {
        /// <summary>
        /// Gets or sets the identifier of the board communication
        /// </summary>
        ElectronicBoardID BoardID { get; set; }

        /// <summary>
        /// Gets or sets the board name
        /// </summary>
        string BoardName { get; set; }

        /// <summary>
        /// Base error code used to compute command error code
        /// </summary>
        ErrorCodes ErrorCodeBase { get; set; }

        /// <summary>
        /// Gets the expected firmware version for each board
        /// </summary>
        string ExpectedFirmwareVersion { get; }

        /// <summary>
        /// Gets or sets a bool indicating whether the board is disabled
        /// </summary>
        bool IsDisabled { get; set; }

        /// <summary>
        /// Event raised to notify connected that firmware must be download
        /// </summary>
        event Action NotifyDownloadFirmware;

        /// <summary>
        /// Event raised to notify connected that board uc has reset
        /// </summary>
        event Action NotifyBoardUcReset;

        /// <summary>
        /// Stop communication, flush and close
        /// </summary>
        void StopCom();

        /// <summary>
        /// Check if port com 232 is available with a small data packet
        /// </summary>
        bool IsPortComAvailable();

        /// <summary>
        /// Execute board command Method acknowledgment and retry management
        /// </summary>
        void ExecuteBoardCommand(IBoardData BData);

        /// <summary>
        /// Each of these runs the board command against one specific board and returns true on
        /// success.
        /// </summary>
        bool ExecuteBoardCommand_Robot();
        bool ExecuteBoardCommand_LoadingPressure();
        bool ExecuteBoardCommand_Thermocycler1();
        bool ExecuteBoardCommand_Thermocycler2();
        bool ExecuteBoardCommand_IMF();

        /// <summary>
        /// Read board version 
        /// </summary>
        /// <param name="throwException">True to throw if error else false to set a string as error</param>
        string GetFirmwareVersion(bool throwException = false);

        /// <summary>
        /// Download firmware to the board
        /// </summary>
        void DownloadFirmware();
    }
}
