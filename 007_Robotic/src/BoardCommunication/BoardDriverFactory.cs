using GalvoTro.Injection.Containers;
using System.Collections.Generic;
using System.Linq;

namespace Robotic.BoardCommunication
{
    /// <summary>
    /// Caches one driver per board ID; the cache is not synchronized.
    /// </summary>
    public class BoardDriverFactory : IBoardDriverFactory
    {   
        #region Fields
        private IInjectionContainer _container;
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
        /// Always resolves a new driver and appends it to the cache for a mapped ID; unmapped IDs
        /// return null after a resolve.
        /// </summary>
        public IBoardDriver NewBoardDriver(CommonDataEnumTypes.ElectronicBoardID boardId)
        {
            IBoardDriver newBoardDriver = _container.Resolve<IBoardDriver>();
            string resolverSuffix = "";
            CommonException.Data.ErrorCodes errorCodeBase = 0;
            bool authorizedId = true;
            switch (boardId)
            {
                case CommonDataEnumTypes.ElectronicBoardID.BOARD_ROBOT:
                    resolverSuffix = "Robot";
                    errorCodeBase = CommonException.Data.ErrorCodes.BoardDriver_Robot;
                    break;
                case CommonDataEnumTypes.ElectronicBoardID.BOARD_LOADING_PRESSURE:
                    resolverSuffix = "LoadingPressure";
                    errorCodeBase = CommonException.Data.ErrorCodes.BoardDriver_LoadingPressure;
                    break;
                case CommonDataEnumTypes.ElectronicBoardID.BOARD_PELTIER_TH1:
                    resolverSuffix = "Thermocycler1";
                    errorCodeBase = CommonException.Data.ErrorCodes.BoardDriver_Thermocycler1;
                    break;
                case CommonDataEnumTypes.ElectronicBoardID.BOARD_PELTIER_TH2:
                    resolverSuffix = "Thermocycler2";
                    errorCodeBase = CommonException.Data.ErrorCodes.BoardDriver_Thermocycler2;
                    break;
                case CommonDataEnumTypes.ElectronicBoardID.BOARD_IMF:
                    resolverSuffix = "IMF";
                    errorCodeBase = CommonException.Data.ErrorCodes.BoardDriver_IMF;
                    break;
                default:
                    resolverSuffix = "";
                    authorizedId = false;
                    errorCodeBase = 0;
                    break;
            }

            if (authorizedId)
            {
                // BoardName must be set first: its setter loads the port and firmware parameters
                // for this name.
                newBoardDriver.BoardName = resolverSuffix;
                newBoardDriver.BoardID = boardId;
                // The base is ORed with exchange error indexes in BuildErrorCode, so every board
                // has a distinct base.
                newBoardDriver.ErrorCodeBase = errorCodeBase;
                _boardDrivers.Add(newBoardDriver);
                return newBoardDriver;
            }
            return null;
        }
    }
}
