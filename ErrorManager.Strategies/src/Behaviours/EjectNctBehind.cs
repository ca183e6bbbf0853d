/*
 * Requests ejection of the NCT behind the one recorded in the error's manufacturing order. It
 * builds a StartEjectNctBehind request on the manufacturing order generator, passing it the NCT
 * id.
 */
using CommonException;
using ErrorManager.Core.Data;
using Supervision.Management.Managers;
using Supervision.Management.RequestAction;

namespace ErrorManager.Strategies.Behaviours
{
    internal class EjectNctBehind : IErrorBehaviour
    {
        private readonly IManufacturingOrderDatasManager _manufacturingOrderDatasManager;
        private readonly IManufacturingOrderGenerator _manufacturingOrderGenerator;

        public EjectNctBehind(IManufacturingOrderDatasManager manufacturingOrderDatasManager, IManufacturingOrderGenerator manufacturingOrderGenerator)
        {
            _manufacturingOrderDatasManager = manufacturingOrderDatasManager;
            _manufacturingOrderGenerator = manufacturingOrderGenerator;
        }

        public void ExecuteBehaviour(IManagedException exception, IErrorData errorData)
        {
            var mo = errorData.Context.ManufacturingOrder;
            if (mo == null)
                return;
            // A missing NCT id returns quietly instead of throwing.
            var nctid = _manufacturingOrderDatasManager.GetNctId(mo);
            if (nctid == null)
                return;
            // A new request object is created for each call and handed the shared generator. The
            // nullable NCT id is unwrapped only after the null check above.
            new StartEjectNctBehind(_manufacturingOrderGenerator).Request(nctid.Value);
        }
    }
}
