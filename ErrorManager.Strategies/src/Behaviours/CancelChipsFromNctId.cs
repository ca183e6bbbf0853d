/*
 * Fails every chip on the NCT recorded for the error's manufacturing order, then recalculates the
 * ETA. Unlike the chip-based variant, the NCT id is read straight from the order data, with no
 * chip lookup.
 */
using CommonException;
using ErrorManager.Core.Data;
using Supervision.Management.ETA;
using Supervision.Management.Managers;

namespace ErrorManager.Strategies.Behaviours
{
    internal class CancelChipsFromNctId : IErrorBehaviour
    {
        private ILocationManager _locationManager;
        private IManufacturingOrderDatasManager _manufacturingOrderDatasManager;
        private IEstimTimeManager _estimatedTimeManager;

        public CancelChipsFromNctId(ILocationManager locationManager,
            IManufacturingOrderDatasManager manufacturingOrderDatasManager, IEstimTimeManager estimatedTimeManager)
        {
            _locationManager = locationManager;
            _manufacturingOrderDatasManager = manufacturingOrderDatasManager;
            _estimatedTimeManager = estimatedTimeManager;
        }
        public void ExecuteBehaviour(IManagedException exception, IErrorData errorData)
        {
            var mo = errorData.Context.ManufacturingOrder;
            if (mo == null)
                return;
            // A null NCT id means the order has no NCT data. The method returns before any chip or
            // ETA change.
            long? nctId = _manufacturingOrderDatasManager.GetNctId(mo);
            if (nctId == null)
                return;
            foreach (var chip in _locationManager.GetChipsByNct(nctId.Value))
            {
                _locationManager.UpdateChipStatus(chip.BarCode, CommonDataEnumTypes.ChipState.Failed, false);
            }
            // This runs even when no chips are found for the NCT, as long as an NCT id existed.
            _estimatedTimeManager.RecalculateETA();
        }
    }
}
