/*
 * Flags the power supply feature of the thermocycler that handles the error's manufacturing order.
 * The order is read from the error context, the order data manager resolves its thermocycler id,
 * and that id picks the TC1 or TC2 supply to put in fault with the exception.
 */
using ErrorManager.Core.Data;
using Supervision.Management.Managers;
using CommonException;
using CommonDataEnumTypes;
using DalFacade.Library.Interfaces.SupervisionPoco;
using FeaturesManagement;

namespace ErrorManager.Strategies.Behaviours
{
    // Puts the thermo power supply feature in fault
    internal class SetThermoPowerSupplyFeatureInFault : IErrorBehaviour
    {
        private IManufacturingOrderDatasManager _manufacturingOrderDatasManager;

        private IFeaturesManager _featuresManager;

        public SetThermoPowerSupplyFeatureInFault(IManufacturingOrderDatasManager manufacturingOrderDatasManager, IFeaturesManager featuresManager)
        {
            _manufacturingOrderDatasManager = manufacturingOrderDatasManager;
            _featuresManager = featuresManager;
        }

        public void ExecuteBehaviour(IManagedException exception, IErrorData errorData)
        {
            var mo = errorData.Context.ManufacturingOrder;
            if (mo == null)
                return;

            var thermocyclerId = _manufacturingOrderDatasManager.GetThermocyclerId(mo);
            // A missing order or an unresolved thermocycler leaves every feature as it was.
            if (thermocyclerId == null)
                return;

            Features featureInFault;
            // Only an id equal to TC1 gives ThermoPowerSupplyTC1; all other ids give
            // ThermoPowerSupplyTC2.
            featureInFault = thermocyclerId == ThermoID.TC1 ? Features.ThermoPowerSupplyTC1 : Features.ThermoPowerSupplyTC2;
            _featuresManager.SetFeatureInFault(exception, featureInFault);
        }
    }
}
