/*
 * Marks each chip held by the thermocycler of the error's manufacturing order as KO at the release
 * job step. The order data manager turns the order into a thermocycler id, and the location
 * manager both lists that thermocycler's chips and stores each flag.
 */
using ErrorManager.Core.Data;
using Supervision.Management.Managers;
using CommonException;
using CommonDataEnumTypes;
using DalFacade.Library.Interfaces.SupervisionPoco;

namespace ErrorManager.Strategies.Behaviours
{
    // Sets release flag to KO
    internal class SetReleaseFlagToKO : IErrorBehaviour
    {
        private ILocationManager _locationManager;

        private IManufacturingOrderDatasManager _manufacturingOrderDatasManager;

        public SetReleaseFlagToKO(ILocationManager locationManager, IManufacturingOrderDatasManager manufacturingOrderDatasManager)
        {
            _locationManager = locationManager;
            _manufacturingOrderDatasManager = manufacturingOrderDatasManager;
        }

        public void ExecuteBehaviour(IManagedException exception, IErrorData errorData)
        {
            var mo = errorData.Context.ManufacturingOrder;
            if (mo == null)
                return;

            var thermocyclerId = _manufacturingOrderDatasManager.GetThermocyclerId(mo);
            if (thermocyclerId == null)
                return;
            
            // The cast to ThermoID follows the null check above, so it only runs with a resolved
            // id. An empty chip list changes nothing.
            var chips = _locationManager.GetChipsByThermocycler((ThermoID)thermocyclerId);
            foreach (IChipDal chip in chips)
            {
                // Each chip is addressed by its bar code when its release flag is written.
                _locationManager.UpdateChipFlagStatus(chip.BarCode, JobStep.Release, ChipFlags.KO);
            }
        }
    }
}
