/*
 * Asks the work action named by the manufacturing order's nomenclature to finish that order.
 * Nothing is done while the instrument is stopping or when the error has no order.
 */
using CommonDataEnumTypes;
using CommonException;
using ErrorManager.Core.Data;
using Robotic;
using Supervision.Management.Managers;

namespace ErrorManager.Strategies.Behaviours
{
    public class EndExecuteManufacturingOrder : IErrorBehaviour
    {
        private readonly IActionsResolver _actionsResolver;
        private IGlobalInstrument _globalInstrument;

        public EndExecuteManufacturingOrder(IActionsResolver actionsResolver, IGlobalInstrument globalInstrument)
        {
            _actionsResolver = actionsResolver;
            _globalInstrument = globalInstrument;
        }

        public void ExecuteBehaviour(IManagedException exception, IErrorData errorData)
        {
            // This check comes before the order lookup, so a stopping instrument skips the
            // behaviour even when an order is present.
            if (_globalInstrument.InstrumentState == InstrumentState.Stopping)
                return;

            var mo = errorData.Context.ManufacturingOrder;
            if (mo == null)
                return;
            // If no work action matches the name, the null-conditional call does nothing.
            _actionsResolver.GetWorkActionByName(mo.Nomenclature.WorkActionName)?.EndExecuteManufacturingOrder(mo);
        }
    }
}
