/*
 * Flags the lid lock feature of the thermocycler behind the error's manufacturing order. The order
 * is read from the error context, its thermocycler id is looked up through the order data manager,
 * and the chosen feature is put in fault with the exception attached.
 */
using ErrorManager.Core.Data;
using CommonException;
using Supervision.Management.Managers;
using CommonDataEnumTypes;
using DalFacade.Library.Interfaces.SupervisionPoco;
using FeaturesManagement;

namespace ErrorManager.Strategies.Behaviours
{
    // Puts the lid lock feature in fault
    internal class SetLidLockFeatureInFault : IErrorBehaviour
    {
        private IManufacturingOrderDatasManager _manufacturingOrderDatasManager;

        private IFeaturesManager _featuresManager;

        public SetLidLockFeatureInFault(IManufacturingOrderDatasManager manufacturingOrderDatasManager, IFeaturesManager featuresManager)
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
            // A missing order or an unresolved thermocycler ends the behaviour, with no feature
            // touched.
            if (thermocyclerId == null)
                return;

            Features featureInFault;
            // An id equal to TC1 gives LidLockTC1, and every other id falls to LidLockTC2.
            featureInFault = thermocyclerId == ThermoID.TC1 ? Features.LidLockTC1 : Features.LidLockTC2;
            _featuresManager.SetFeatureInFault(exception, featureInFault);
        }

    }
}
