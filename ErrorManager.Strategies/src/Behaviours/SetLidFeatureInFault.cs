/*
 * Flags the lid feature of the thermocycler tied to the error's manufacturing order. The order
 * comes from the error context, the order data manager turns it into a thermocycler id, and the
 * features manager records the fault against the exception.
 */
using ErrorManager.Core.Data;
using CommonException;
using Supervision.Management.Managers;
using CommonDataEnumTypes;
using DalFacade.Library.Interfaces.SupervisionPoco;
using FeaturesManagement;

namespace ErrorManager.Strategies.Behaviours
{
    // Puts the lid feature in fault
    internal class SetLidFeatureInFault : IErrorBehaviour
    {
        private IManufacturingOrderDatasManager _manufacturingOrderDatasManager;

        private IFeaturesManager _featuresManager;

        public SetLidFeatureInFault(IManufacturingOrderDatasManager manufacturingOrderDatasManager, IFeaturesManager featuresManager)
        {
            _manufacturingOrderDatasManager = manufacturingOrderDatasManager;
            _featuresManager = featuresManager;
        }
        public void ExecuteBehaviour(IManagedException exception, IErrorData errorData)
        {
            var mo = errorData.Context.ManufacturingOrder;
            // An error raised without a manufacturing order has no thermocycler to blame, so
            // nothing is flagged.
            if (mo == null)
                return;

            var thermocyclerId = _manufacturingOrderDatasManager.GetThermocyclerId(mo);
            if (thermocyclerId == null)
                return;

            Features featureInFault;
            // Only TC1 selects the TC1 lid; any other non-null id selects the TC2 lid.
            featureInFault = thermocyclerId == ThermoID.TC1 ? Features.LidTC1 : Features.LidTC2;
            _featuresManager.SetFeatureInFault(exception, featureInFault);
        }
    }
}
