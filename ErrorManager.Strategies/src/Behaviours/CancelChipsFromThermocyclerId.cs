/*
 * Fails every chip on the thermocycler recorded for the error's manufacturing order, then
 * recalculates the ETA. The thermocycler id comes from the order data, and the location manager
 * lists the chips on it.
 */
using CommonDataEnumTypes;
using CommonException;
using ErrorManager.Core.Data;
using Supervision.Management.ETA;
using Supervision.Management.Managers;

namespace ErrorManager.Strategies.Behaviours
{
    internal class CancelChipsFromThermocyclerId : IErrorBehaviour
    {
        private ILocationManager _locationManager;
        private IManufacturingOrderDatasManager _manufacturingOrderDatasManager;
        private IEstimTimeManager _estimatedTimeManager;

        public CancelChipsFromThermocyclerId(ILocationManager locationManager,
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
            // If no thermocycler is recorded, the method exits before touching chips or the ETA.
            ThermoID? thermoId = _manufacturingOrderDatasManager.GetThermocyclerId(mo);
            if (thermoId == null)
                return;
            // The cast unwraps the nullable id, which is known to be non-null here.
            foreach (var chip in _locationManager.GetChipsByThermocycler((ThermoID)thermoId))
            {
                _locationManager.UpdateChipStatus(chip.BarCode, CommonDataEnumTypes.ChipState.Failed, false);
            }
            _estimatedTimeManager.RecalculateETA();
        }
    }
}
