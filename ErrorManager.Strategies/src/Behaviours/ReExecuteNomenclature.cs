/*
 * Restarts the thermocycler sequence step that matches the failed order's work action. It sends a
 * request on the manufacturing order generator for the order's thermocycler and NCT. Both ids must
 * be present, and the instrument must not be stopping. The switch groups work actions into four
 * restart requests. Any work action not listed produces no request.
 */
using CommonException;
using ErrorManager.Core.Data;
using Supervision.Management.Managers;
using Robotic;
using Supervision.Management.RequestAction;
using CommonDataEnumTypes;

namespace ErrorManager.Strategies.Behaviours
{
    internal class ReExecuteNomenclature : IErrorBehaviour
    {
        private IManufacturingOrderDatasManager _manufacturingOrderDatasManager;
        private IManufacturingOrderGenerator _manufacturingOrderGenerator;
        private IGlobalInstrument _globalInstrument;
        public ReExecuteNomenclature(IManufacturingOrderDatasManager manufacturingOrderDatasManager,
            IManufacturingOrderGenerator manufacturingOrderGenerator, IGlobalInstrument globalInstrument)
        {
            _manufacturingOrderDatasManager = manufacturingOrderDatasManager;
            _manufacturingOrderGenerator = manufacturingOrderGenerator;
            _globalInstrument = globalInstrument;
        }
        public void ExecuteBehaviour(IManagedException exception, IErrorData errorData)
        {
            if (_globalInstrument.InstrumentState == InstrumentState.Stopping)
                return;

            var mo = errorData.Context.ManufacturingOrder;
            if (mo == null)
                return;
            // Both the thermocycler id and the NCT id are read before the switch. Each request
            // needs both, so a missing one ends the method with no request.
            var thermoId = _manufacturingOrderDatasManager.GetThermocyclerId(mo);
            if (thermoId == null)
                return;
            long? nctId = _manufacturingOrderDatasManager.GetNctId(mo);
            if (nctId == null)
                return;
            // For example, an order whose action is LoadChipToThermocycler, on TC1 with NCT 7,
            // leads to StartPrepareThermocycler.Request(TC1, 7).
            switch (mo.Nomenclature.WorkActionName)
            {
                // Actions from the opening and preparation stage all restart the
                // prepare-thermocycler request.
                case WorkActionName.OpenThermocyclerAction:
                case WorkActionName.EndPrepareThermocycler:
                case WorkActionName.PreparePartition:
                case WorkActionName.BeginPrepareThermocycler:
                case WorkActionName.LoadChipToThermocycler:
                    new StartPrepareThermocycler(_manufacturingOrderGenerator).Request((ThermoID)thermoId, nctId.Value);
                    break;
                // Actions for the thermocycling stage restart StartThermocycling. The failed order
                // is passed along with the ids.
                case WorkActionName.RunThermocyclingProgram:
                case WorkActionName.CloseAndLockThermocycler:
                    new StartThermocycling(_manufacturingOrderGenerator).Request((ThermoID)thermoId, nctId.Value, mo);
                    break;
                // Actions for the unload stage restart the unload request with the ids only.
                case WorkActionName.UnloadChipsToWorkingArea:
                case WorkActionName.UnlockAndOpenThermocycler:
                case WorkActionName.BeginUnloadThermocycler:
                    new StartUnLoadThermocycler(_manufacturingOrderGenerator).Request((ThermoID)thermoId, nctId.Value);
                    break;
                // Closing the thermocycler has its own request. Like thermocycling, it also
                // receives the failed order.
                case WorkActionName.CloseThermocyclerAction:
                    new StartCloseThermocycler(_manufacturingOrderGenerator).Request((ThermoID)thermoId, nctId.Value, mo);
                    break;
            }
        }
    }
}
