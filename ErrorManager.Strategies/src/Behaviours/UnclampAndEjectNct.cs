/*
 * Starts the unclamp and eject procedure for the NCT linked to the error's manufacturing order.
 * The NCT id comes from the order data manager. The request goes through a StartUnclampAndEjectNct
 * action built on the injected manufacturing order generator.
 */
using ErrorManager.Core.Data;
using Supervision.Management.Managers;
using Supervision.Management.RequestAction;
using CommonException;
using CommonDataEnumTypes;
using DalFacade.Library.Interfaces.SupervisionPoco;

namespace ErrorManager.Strategies.Behaviours
{
    // Starts unclamp and eject nct procedure
    internal class UnclampAndEjectNct : IErrorBehaviour
    {
        private readonly IManufacturingOrderDatasManager _manufacturingOrderDatasManager;
        private readonly IManufacturingOrderGenerator _manufacturingOrderGenerator;

        public UnclampAndEjectNct(IManufacturingOrderDatasManager manufacturingOrderDatasManager, IManufacturingOrderGenerator manufacturingOrderGenerator)
        {
            _manufacturingOrderDatasManager = manufacturingOrderDatasManager;
            _manufacturingOrderGenerator = manufacturingOrderGenerator;
        }

        /// <summary>
        /// A missing manufacturing order or a missing NCT id stops the request here.
        /// </summary>
        public void ExecuteBehaviour(IManagedException exception, IErrorData errorData)
        {
            var mo = errorData.Context.ManufacturingOrder;
            if (mo == null)
                return;

            var nctId = _manufacturingOrderDatasManager.GetNctId(mo);
            if (nctId == null)
                return;

            // A new request action is built on each call and shares only the injected generator.
            // The cast to long comes after the null check, so a missing id never reaches the
            // request.
            StartUnclampAndEjectNct unclamp = new StartUnclampAndEjectNct(_manufacturingOrderGenerator);
            unclamp.Request((long)nctId!);
        }
    }
}
