/*
 * Puts both lid features, LidTC1 and LidTC2, in fault with the triggering exception. This does not
 * depend on the error context, so no order or thermocycler needs to be present.
 */
using CommonDataEnumTypes;
using CommonException;
using ErrorManager.Core.Data;
using FeaturesManagement;
using Supervision.Management.Managers;

namespace ErrorManager.Strategies.Behaviours
{
    internal class SetBothLidFeaturesInFault : IErrorBehaviour
    {
        private IManufacturingOrderDatasManager _manufacturingOrderDatasManager;
        private IFeaturesManager _featuresManager;
        public SetBothLidFeaturesInFault(IManufacturingOrderDatasManager manufacturingOrderDatasManager,
            IFeaturesManager featuresManager)
        {
            _manufacturingOrderDatasManager = manufacturingOrderDatasManager;
            _featuresManager = featuresManager;
        }
        public void ExecuteBehaviour(IManagedException exception, IErrorData errorData)
        {

            // Both lids are faulted one after the other, and no thermocycler is read from the
            // context to choose between them.
            _featuresManager.SetFeatureInFault(exception, Features.LidTC1);
            _featuresManager.SetFeatureInFault(exception, Features.LidTC2);
        }
    }
}
