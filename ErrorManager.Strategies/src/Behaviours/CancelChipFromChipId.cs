/*
 * Marks a single chip as Failed and recalculates the ETA. The chip is the one attached to the
 * manufacturing order in the error context. The order gives a barcode through the data manager,
 * the barcode gives a chip record through the location manager, and that chip is failed.
 */
using CommonException;
using ErrorManager.Core.Data;
using Supervision.Management.ETA;
using Supervision.Management.Managers;

namespace ErrorManager.Strategies.Behaviours
{
    internal class CancelChipFromChipId : IErrorBehaviour
    {
        private ILocationManager _locationManager;
        private IManufacturingOrderDatasManager _manufacturingOrderDatasManager;
        private IEstimTimeManager _estimatedTimeManager;

        public CancelChipFromChipId(ILocationManager locationManager,
            IManufacturingOrderDatasManager manufacturingOrderDatasManager, IEstimTimeManager estimatedTimeManager)
        {
            _locationManager = locationManager;
            _manufacturingOrderDatasManager = manufacturingOrderDatasManager;
            _estimatedTimeManager = estimatedTimeManager;
        }
        public void ExecuteBehaviour(IManagedException exception, IErrorData errorData)
        {
            // Each lookup below returns early on null. No status change and no ETA recalculation
            // happen unless every step finds a value.
            var mo = errorData.Context.ManufacturingOrder;
            if (mo == null)
                return;
            string chipBarCode = _manufacturingOrderDatasManager.GetChipBarCode(mo);
            if (chipBarCode == null)
                return;
            var chip = _locationManager.GetChip(chipBarCode);
            if (chip == null)
                return;
            // The barcode is taken from the chip record just fetched, not from the value returned
            // by the data manager.
            _locationManager.UpdateChipStatus(chip.BarCode, CommonDataEnumTypes.ChipState.Failed, false);
            _estimatedTimeManager.RecalculateETA();
        }
    }
}
