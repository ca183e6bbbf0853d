using CommonException;
using ErrorManager.Core.Data;
using Supervision.Management.Managers;
using Supervision.Management.RequestAction;

namespace ErrorManager.Strategies.Behaviours
{
    /// <summary>
    /// Requests ejection of the NCT behind the one recorded in the failing order's data.
    /// </summary>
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
            // The null-forgiving operator asserts the NCT id is present; a missing id throws here
            // instead of returning quietly.
            var nctid = _manufacturingOrderDatasManager.GetNctId(mo)!.Value;
            new StartEjectNctBehind(_manufacturingOrderGenerator).Request(nctid);
        }
    }
}
