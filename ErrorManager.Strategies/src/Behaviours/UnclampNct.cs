/*
 * When an error arrives, looks up the NCT used by the failing manufacturing order and passes its
 * id to a new StartUnclampNct request built on the injected order generator.
 */
using ErrorManager.Core.Data;
using Supervision.Management.Managers;
using CommonData.Interfaces;
using Supervision.Management.RequestAction;
using CommonException;
using CommonDataEnumTypes;
using DalFacade.Library.Interfaces.SupervisionPoco;

namespace ErrorManager.Strategies.Behaviours
{
    // Starts unclamp nct procedure
    internal class UnclampNct : IErrorBehaviour
    {
        private readonly IManufacturingOrderDatasManager _manufacturingOrderDatasManager;
        /// <summary>
        /// Held only to build the unclamp request; this class never calls it directly.
        /// </summary>
        private readonly IManufacturingOrderGenerator _manufacturingOrderGenerator;

        public UnclampNct(IManufacturingOrderDatasManager manufacturingOrderDatasManager, IManufacturingOrderGenerator manufacturingOrderGenerator)
        {
            _manufacturingOrderDatasManager = manufacturingOrderDatasManager;
            _manufacturingOrderGenerator = manufacturingOrderGenerator;
        }

        /// <summary>
        /// A missing manufacturing order or a missing NCT id stops the request.
        /// </summary>
        public void ExecuteBehaviour(IManagedException exception, IErrorData errorData)
        {
            var mo = errorData.Context.ManufacturingOrder;
            if (mo == null)
                return;

            // The id comes back nullable, so the order may carry no NCT.
            var nctId = _manufacturingOrderDatasManager.GetNctId(mo);
            if (nctId == null)
                return;
            // The null check above makes the long cast safe to take; a fresh request object is
            // made on each call.
            new StartUnclampNct(_manufacturingOrderGenerator).Request((long)nctId!);
        }
    }
}
