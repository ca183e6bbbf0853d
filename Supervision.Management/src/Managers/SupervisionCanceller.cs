/*
 * Reports the data layer's count of unfinished manufacturing orders and cancels jobs by marking
 * every chip on board as Failed through the location manager. SupervisionCore waits for that count
 * to reach zero before calling CancelAllJobs and stopping the instrument.
 */
using DalFacade.Library.Interfaces;
using DalFacade.Library.Interfaces.SupervisionPoco;

namespace Supervision.Management.Managers
{
    internal class SupervisionCanceller : ISupervisionCanceller
    {
        private IDalSupervisionFacade _dalSupervisionFacade;
        private ILocationManager _locationManager;
        public SupervisionCanceller(IDalSupervisionFacade dalSupervisionFacade, ILocationManager locationManager)
        {
            _dalSupervisionFacade = dalSupervisionFacade;
            _locationManager = locationManager;
        }

        public long ManufacturingOrdersNotFinished
        {
            get
            {
                return _dalSupervisionFacade.ManufacturingOrdersNotFinished;
            }
        }

        public void CancelAllJobs()
        {
            // An empty list updates nothing.
            List<IChipDal> chips = _dalSupervisionFacade.GetChipsOnBoard();
            foreach(IChipDal chip in chips)
            {
                _locationManager.UpdateChipStatus(chip.BarCode, CommonDataEnumTypes.ChipState.Failed, false);
            }
        }
    }
}
