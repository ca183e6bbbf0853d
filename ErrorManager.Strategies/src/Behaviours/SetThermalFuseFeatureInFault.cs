/*
 * Flags the thermal fuse feature of the thermocycler linked to the error's manufacturing order.
 * The order is taken from the error context, the order data manager gives its thermocycler id, and
 * the features manager puts the chosen fuse in fault with the exception.
 */
using ErrorManager.Core.Data;
using CommonException;
using Supervision.Management.Managers;
using CommonDataEnumTypes;
using DalFacade.Library.Interfaces.SupervisionPoco;
using FeaturesManagement;

namespace ErrorManager.Strategies.Behaviours
{
    // Puts the thermal fuse feature in fault
    internal class SetThermalFuseFeatureInFault : IErrorBehaviour
    {
        private IManufacturingOrderDatasManager _manufacturingOrderDatasManager;

        private IFeaturesManager _featuresManager;

        public SetThermalFuseFeatureInFault(IManufacturingOrderDatasManager manufacturingOrderDatasManager, IFeaturesManager featuresManager)
        {
            _manufacturingOrderDatasManager = manufacturingOrderDatasManager;
            _featuresManager = featuresManager;
        }

        public void ExecuteBehaviour(IManagedException exception, IErrorData errorData)
        {
            var mo = errorData.Context.ManufacturingOrder;
            // Without an order there is no thermocycler to look up, so the behaviour stops here.
            if (mo == null)
                return;

            var thermocyclerId = _manufacturingOrderDatasManager.GetThermocyclerId(mo);
            if (thermocyclerId == null)
                return;

            Features featureInFault;
            // TC1 maps to ThermalFuseTC1; any other non-null id maps to ThermalFuseTC2.
            featureInFault = thermocyclerId == ThermoID.TC1 ? Features.ThermalFuseTC1 : Features.ThermalFuseTC2;
            _featuresManager.SetFeatureInFault(exception, featureInFault);
        }
    }
}
