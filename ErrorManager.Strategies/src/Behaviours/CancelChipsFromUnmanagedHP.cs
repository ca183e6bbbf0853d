/*
 * Cancels chips sitting on heating plates that the instrument reports as unmanaged on the order's
 * thermocycler. For each such plate it stops the plate's regulation and fails the chip. Chips on
 * the thermocycler are first sorted into three bench slots by location. Each HeatingPlateID value
 * then indexes both the managed-plates array and those slots. Only chips in Partitioning,
 * Releasing or Amplifying are affected. The ETA is recalculated whenever a thermocycler id is
 * found.
 */
using CommonDataEnumTypes;
using CommonException;
using DalFacade.Library.Interfaces.SupervisionPoco;
using ErrorManager.Core.Data;
using Robotic;
using Supervision.Management.ETA;
using Supervision.Management.Managers;

namespace ErrorManager.Strategies.Behaviours
{
    internal class CancelChipsFromUnmanagedHP : IErrorBehaviour
    {
        private ILocationManager _locationManager;
        private IGlobalInstrument _globalInstrument;
        private IManufacturingOrderDatasManager _manufacturingOrderDatasManager;
        private IEstimTimeManager _estimatedTimeManager;

        public CancelChipsFromUnmanagedHP(ILocationManager locationManager,
            IGlobalInstrument globalInstrument, IManufacturingOrderDatasManager manufacturingOrderDatasManager, IEstimTimeManager estimatedTimeManager)
        {
            _locationManager = locationManager;
            _globalInstrument = globalInstrument;
            _manufacturingOrderDatasManager = manufacturingOrderDatasManager;
            _estimatedTimeManager = estimatedTimeManager;
        }
        public void ExecuteBehaviour(IManagedException exception, IErrorData errorData)
        {
            var mo = errorData.Context.ManufacturingOrder;
            if (mo == null)
                return;
            ThermoID? thermoId = _manufacturingOrderDatasManager.GetThermocyclerId(mo);
            if (thermoId == null)
                return;
            var chips = _locationManager.GetChipsByThermocycler((ThermoID)thermoId);
            // The list starts with three null entries so that indexes 0 to 2 can be assigned
            // below. A List indexer throws for indexes it does not yet hold. A slot that stays
            // null means no chip sits at that bench location.
            var chipsOnBenches = new List<IChipDal> { null, null, null };

            // TC1 selects the TC1_x locations; any other id selects TC2_x. If several chips report
            // the same location, FirstOrDefault keeps the first one.
            chipsOnBenches[0] = thermoId == ThermoID.TC1 ? chips.FirstOrDefault(c => c.CurrentLocation == RoboticLocation.TC1_1) : chips.FirstOrDefault(c => c.CurrentLocation == RoboticLocation.TC2_1);
            chipsOnBenches[1] = thermoId == ThermoID.TC1 ? chips.FirstOrDefault(c => c.CurrentLocation == RoboticLocation.TC1_2) : chips.FirstOrDefault(c => c.CurrentLocation == RoboticLocation.TC2_2);
            chipsOnBenches[2] = thermoId == ThermoID.TC1 ? chips.FirstOrDefault(c => c.CurrentLocation == RoboticLocation.TC1_3) : chips.FirstOrDefault(c => c.CurrentLocation == RoboticLocation.TC2_3);

            // The integer of each HeatingPlateID value is used as an index into both the managed
            // array and the three-slot list, so every value must fall within 0 to 2. For example,
            // with TC2, a plate whose value is 1, reported unmanaged, and a chip at TC2_2 in
            // Amplifying: that plate's regulation on TC2 is stopped and the chip is failed.
            foreach (var heatingplate in Enum.GetValues(typeof(HeatingPlateID)))
            {
                // A managed plate, or an empty bench, is left alone.
                if (_globalInstrument.GetManagedHeatingPlates((ThermoID)thermoId)[(int)heatingplate] == false && chipsOnBenches[(int)heatingplate] != null)
                {
                    if (chipsOnBenches[(int)heatingplate].State == CommonDataEnumTypes.ChipState.Partitioning ||
                        chipsOnBenches[(int)heatingplate].State == CommonDataEnumTypes.ChipState.Releasing ||
                        chipsOnBenches[(int)heatingplate].State == CommonDataEnumTypes.ChipState.Amplifying)
                    {
                        // Regulation is stopped before the chip is marked Failed. A chip in any
                        // other state on an unmanaged plate keeps both its state and its plate
                        // regulation.
                        _globalInstrument.StopHeatingPlateRegulation((HeatingPlateID)heatingplate, (ThermoID)thermoId);
                        _locationManager.UpdateChipStatus(chipsOnBenches[(int)heatingplate].BarCode, CommonDataEnumTypes.ChipState.Failed, false);
                    }
                }

            }
            _estimatedTimeManager.RecalculateETA();
        }
    }
}
