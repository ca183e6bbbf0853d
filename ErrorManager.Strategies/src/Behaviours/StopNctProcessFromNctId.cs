/*
 * Clears the in-process state of the NCT tied to the error's manufacturing order. The order data
 * manager resolves the NCT id from the order, and the location manager is told to set that NCT to
 * no process.
 */
using ErrorManager.Core.Data;
using Supervision.Management.Managers;
using CommonException;
using DalFacade.Library.Interfaces.SupervisionPoco;
using CommonDataEnumTypes;

namespace ErrorManager.Strategies.Behaviours
{
    // Sets NCT's manufacturing in Process to NONE
    internal class StopNctProcessFromNctId : IErrorBehaviour
    {
        private IManufacturingOrderDatasManager _manufacturingOrderDatasManager;
        private ILocationManager _locationManager;

        public StopNctProcessFromNctId(IManufacturingOrderDatasManager manufacturingOrderDatasManager, ILocationManager locationManager)
        {
            _manufacturingOrderDatasManager = manufacturingOrderDatasManager;
            _locationManager = locationManager;
        }

        public void ExecuteBehaviour(IManagedException exception, IErrorData errorData)
        {
            var mo = errorData.Context.ManufacturingOrder;
            if(mo == null)
                return;

            var nctId = _manufacturingOrderDatasManager.GetNctId(mo);
            if (nctId == null)
                return;

            // The cast to long follows the null check above, so it only runs with a resolved id.
            _locationManager.SetNctInProcess((long)nctId, InProcessNctRequestAction.NoProcess);
        }
    }
}
