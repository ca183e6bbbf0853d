/*
 * Stops thermocycler regulation for the thermocycler recorded in the error's manufacturing order.
 * Chip states and the ETA are not touched.
 */
using CommonDataEnumTypes;
using CommonException;
using ErrorManager.Core.Data;
using Robotic;
using Supervision.Management.Managers;

namespace ErrorManager.Strategies.Behaviours
{
    internal class CancelThermocyclingProgram : IErrorBehaviour
    {
        private IGlobalInstrument _globalInstrument;
        private IManufacturingOrderDatasManager _manufacturingOrderDatasManager;

        public CancelThermocyclingProgram(IGlobalInstrument globalInstrument,
            IManufacturingOrderDatasManager manufacturingOrderDatasManager)
        {
            _globalInstrument = globalInstrument;
            _manufacturingOrderDatasManager = manufacturingOrderDatasManager;
        }
        public void ExecuteBehaviour(IManagedException exception, IErrorData errorData)
        {
            // Without an order or a thermocycler id there is nothing to target, so the method
            // returns without stopping anything.
            var mo = errorData.Context.ManufacturingOrder;
            if (mo == null)
                return;
            ThermoID? thermoId = _manufacturingOrderDatasManager.GetThermocyclerId(mo);
            if (thermoId == null)
                return;
            _globalInstrument.StopThermocyclerRegulation((ThermoID)thermoId);
        }
    }
}
