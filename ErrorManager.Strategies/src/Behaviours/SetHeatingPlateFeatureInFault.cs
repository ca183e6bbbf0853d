/*
 * Puts the heating-plate feature of the order's thermocycler in fault with the triggering
 * exception. It stops early if no order or thermocycler id is available.
 */
using CommonDataEnumTypes;
using CommonException;
using ErrorManager.Core.Data;
using FeaturesManagement;
using Supervision.Management.Managers;

namespace ErrorManager.Strategies.Behaviours
{
    internal class SetHeatingPlateFeatureInFault : IErrorBehaviour
    {
        private IManufacturingOrderDatasManager _manufacturingOrderDatasManager;
        private IFeaturesManager _featuresManager;
        public SetHeatingPlateFeatureInFault(IManufacturingOrderDatasManager manufacturingOrderDatasManager,
            IFeaturesManager featuresManager)
        {
            _manufacturingOrderDatasManager = manufacturingOrderDatasManager;
            _featuresManager = featuresManager;
        }
        public void ExecuteBehaviour(IManagedException exception, IErrorData errorData)
        {
            var mo = errorData.Context.ManufacturingOrder;
            if (mo == null)
                return;
            ThermoID? thermoId = _manufacturingOrderDatasManager.GetThermocyclerId(mo);
            if (thermoId == null)
                return;
            // TC1 maps to HeatingPlatesTC1. Every other thermocycler id maps to HeatingPlatesTC2.
            var feature = (ThermoID)thermoId == ThermoID.TC1 ? Features.HeatingPlatesTC1 : Features.HeatingPlatesTC2;

            _featuresManager.SetFeatureInFault(exception, feature);
        }
    }
}
