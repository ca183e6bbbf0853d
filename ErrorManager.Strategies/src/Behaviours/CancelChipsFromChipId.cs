/*
 * Fails every chip that shares an NCT with the chip tied to the error's manufacturing order, then
 * recalculates the ETA. The order is resolved to a barcode, then to a chip, and then to that
 * chip's NCT id. The location manager lists all chips on that NCT, and each one is set to Failed.
 */
using CommonException;
using ErrorManager.Core.Data;
using Supervision.Management.ETA;
using Supervision.Management.Managers;

namespace ErrorManager.Strategies.Behaviours
{
    internal class CancelChipsFromChipId : IErrorBehaviour
    {
        private ILocationManager _locationManager;
        private IManufacturingOrderDatasManager _manufacturingOrderDatasManager;
        private IEstimTimeManager _estimatedTimeManager;

        public CancelChipsFromChipId(ILocationManager locationManager,
            IManufacturingOrderDatasManager manufacturingOrderDatasManager, IEstimTimeManager estimatedTimeManager)
        {
            _locationManager = locationManager;
            _manufacturingOrderDatasManager = manufacturingOrderDatasManager;
            _estimatedTimeManager = estimatedTimeManager;
        }
        public void ExecuteBehaviour(IManagedException exception, IErrorData errorData)
        {
            // There are four exit points: no order, no barcode, no chip record, and no NCT on the
            // chip. In each of them nothing is changed and the ETA is left alone.
            var mo = errorData.Context.ManufacturingOrder;
            if (mo == null)
                return;
            string chipBarCode = _manufacturingOrderDatasManager.GetChipBarCode(mo);
            if (chipBarCode == null)
                return;
            var chip = _locationManager.GetChip(chipBarCode);
            if (chip == null)
                return;
            if (chip.NctId == null)
                return;
            // The NCT id is nullable. It is unwrapped only after the null check above, so Value
            // cannot throw here.
            foreach (var c in _locationManager.GetChipsByNct(chip.NctId.Value))
            {
                _locationManager.UpdateChipStatus(c.BarCode, CommonDataEnumTypes.ChipState.Failed, false);
            }
            _estimatedTimeManager.RecalculateETA();
        }
    }
}
