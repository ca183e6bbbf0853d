/*
 * Serves electronic-board details and firmware download to remote clients. Each board's driver is
 * looked up through the board driver factory by ElectronicBoardID. The download runs inside a
 * command started by the robotic command manager, and its id and status come back in a
 * RoboticCmdPoco for tracking.
 */
using CommonData;
using GalvoTro.Communication.Grpc.Server;
using Robotic.BoardCommunication;
using Robotic.RoboticCommand;
using CommunicationInterfaces;
using CommunicationPocos;
using CommonDataEnumTypes;
using CommonException.Extensions;

namespace Robotic.Communication
{
    public class ServerBoardDriver : ServerModuleBase, IBoardDriverCommunication
    {

        private readonly IBoardDriverFactory _boardDriverFactory;
        private readonly IRoboticCmdManager _cmdManager;

        public ServerBoardDriver(IBoardDriverFactory boardDriverFactory, IRoboticCmdManager cmdManager, IServerProxy serverProxy)
            : base(serverProxy)
        {
            _boardDriverFactory = boardDriverFactory;
            _cmdManager = cmdManager;
        }

        ~ServerBoardDriver()
        {

        }

        private IBoardDriver GetBoardDriver(ElectronicBoardID boardID)
        {
            return _boardDriverFactory.BoardDriver(boardID);
        }

        public ElecBoardPropertiesPoco GetProperties(ElectronicBoardID Board)
        {
            var boardDriver = GetBoardDriver(Board);
            // Pairs the version from GetFirmwareVersion with ExpectedFirmwareVersion so a client
            // can compare them.
            return new ElecBoardPropertiesPoco
            {
                BoardName               = boardDriver.BoardName,
                FirmwareVersion         = boardDriver.GetFirmwareVersion(false),
                ExpectedFirmwareVersion = boardDriver.ExpectedFirmwareVersion,
            };
        }

        public RoboticCmdPoco LaunchDownloadFirmware(ElectronicBoardID Board)
        {
            var boardDriver = GetBoardDriver(Board);
            // The lambda captures the driver looked up just before, so the command acts on the
            // board chosen here. The status returned is whatever RunCmd reports at that moment.
            var robCmd = _cmdManager.RunCmd(() => boardDriver.DownloadFirmware());
            return new RoboticCmdPoco
            {
                IdCmd = robCmd.Id,
                StatusCmd = robCmd.StatusCmd,
                ErrorMessage = robCmd.Exception?.Message,
                ErrorCode = robCmd.Exception.GetManagedExceptionErrorCode()
            };
        }
    }
}
