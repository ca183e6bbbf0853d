using ErrorManager.Core.Behaviours;
using ErrorManager.Core.Data;
using static CommonData.Tools.EnumTools;
using Supervision.Management.Managers;
using CommonData.Datas;
using CommonException;
using CommonDataEnumTypes;
using DalFacade.Library.Interfaces.SupervisionPoco;
using FeaturesManagement;

namespace ErrorManager.Strategies.Behaviours
{
    // Puts the thermo pressure feature in fault
    internal class SetThermoPressureFeatureInFault : IErrorBehaviour
    {
        private IManufacturingOrderDatasManager _manufacturingOrderDatasManager;

        private IFeaturesManager _featuresManager;

        public SetThermoPressureFeatureInFault(IManufacturingOrderDatasManager manufacturingOrderDatasManager, IFeaturesManager featuresManager)
        {
            _manufacturingOrderDatasManager = manufacturingOrderDatasManager;
            _featuresManager = featuresManager;
        }

        /// <summary>
        /// With no manufacturing order or thermocycler id, no pressure feature is faulted and the
        /// call returns.
        /// </summary>
        public void ExecuteBehaviour(IManagedException exception, IErrorData errorData)
        {
            var mo = errorData.Context.ManufacturingOrder;
            if (mo == null)
                return;

            var thermocyclerId = _manufacturingOrderDatasManager.GetThermocyclerId(mo);
            if (thermocyclerId == null)
                return;

            Features featureInFault;
            // Only SAMPLE selects the sample pressure feature; any other thermocycler id maps to
            // the reagent pressure feature.
            featureInFault = thermocyclerId == ThermoID.SAMPLE ? Features.SampleThermocyclerPressure : Features.ReagentThermocyclerPressure;
            _featuresManager.SetFeatureInFault(exception, featureInFault);
        }
    }
}
