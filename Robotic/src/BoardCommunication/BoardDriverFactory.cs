/*
 * Keeps one board driver per board ID. A lookup returns a cached driver; otherwise a new one is
 * resolved from the injection container, given its name, ID and error-code base, and cached.
 * Unhandled IDs return null and cache nothing, so every lookup for them tries again.
 */
using GalvoTro.Injection.Containers;
using System.Collections.Generic;
using System.Linq;

namespace Robotic.BoardCommunication
{
    public class BoardDriverFactory : IBoardDriverFactory
    {   
        #region Fields
        private IInjectionContainer _container;
        /// <summary>
        /// Drivers created so far, searched in order by BoardID; the first match wins.
        /// </summary>
        private List<IBoardDriver> _boardDrivers = new List<IBoardDriver>();
        #endregion

        public BoardDriverFactory(IInjectionContainer container)
        {
            _container = container;
        }

        public IBoardDriver BoardDriver(CommonDataEnumTypes.ElectronicBoardID boardId)
        {
            IBoardDriver board = _boardDrivers.FirstOrDefault(b => b.BoardID == boardId);

            if(board == null)
            {
                board = NewBoardDriver(boardId);
            }
            return board;
        }

        /// <summary>
        /// For example, Thermocycler1Board gives the name "Thermocycler1", so its parameters come
        /// from keys like "ElectronicBoard.Thermocycler1.FirmwareFile", and its error base is
        /// BaseErrorBoardTC1. Called directly, it appends another driver even if one already exists
        /// for the ID.
        /// </summary>
        public IBoardDriver NewBoardDriver(CommonDataEnumTypes.ElectronicBoardID boardId)
        {
            IBoardDriver newBoardDriver = _container.Resolve<IBoardDriver>();
            string resolverSuffix = "";
            CommonException.Data.ErrorCodes errorCodeBase = 0;
            bool authorizedId = true;
            switch (boardId)
            {
                case CommonDataEnumTypes.ElectronicBoardID.RobotBoard:
                    resolverSuffix = "Robot";
                    errorCodeBase = CommonException.Data.ErrorCodes.BaseErrorBoardRobot;
                    break;
                case CommonDataEnumTypes.ElectronicBoardID.LoadingPressureBoard:
                    resolverSuffix = "LoadingPressure";
                    errorCodeBase = CommonException.Data.ErrorCodes.BaseErrorBoardLoadingPressure;
                    break;
                case CommonDataEnumTypes.ElectronicBoardID.Thermocycler1Board:
                    resolverSuffix = "Thermocycler1";
                    errorCodeBase = CommonException.Data.ErrorCodes.BaseErrorBoardTC1;
                    break;
                case CommonDataEnumTypes.ElectronicBoardID.Thermocycler2Board:
                    resolverSuffix = "Thermocycler2";
                    errorCodeBase = CommonException.Data.ErrorCodes.BaseErrorBoardTC2;
                    break;
                case CommonDataEnumTypes.ElectronicBoardID.IMFBoard:
                    resolverSuffix = "IMF";
                    errorCodeBase = CommonException.Data.ErrorCodes.BaseErrorBoardIMF;
                    break;
                default:
                    resolverSuffix = "";
                    authorizedId = false;
                    errorCodeBase = 0;
                    break;
            }

            if (authorizedId)
            {
                // The name is set first because setting it loads the board's parameters; a
                // parameter failure throws here, before the driver is cached.
                newBoardDriver.BoardName = resolverSuffix;
                newBoardDriver.BoardID = boardId;
                newBoardDriver.ErrorCodeBase = errorCodeBase;
                _boardDrivers.Add(newBoardDriver);
                return newBoardDriver;
            }
            return null;
        }
    }
}
