/*
 * Builds a fresh manufacturing order from the failed order's nomenclature, copies the failed
 * order's data onto it, and hands it to the supervision core for execution. It does nothing while
 * the instrument is stopping or when the error carries no order.
 */
using CommonException;
using ErrorManager.Core.Data;
using Supervision.Management.Managers;
using Robotic;
using CommonData.Interfaces;
using CommonDataEnumTypes;

namespace ErrorManager.Strategies.Behaviours
{
    internal class ReExecuteManufacturingOrder : IErrorBehaviour
    {
        private INomenclatureConfigurator _nomenclatureConfigurator;
        private IManufacturingOrderDatasManager _manufacturingOrderDatasManager;
        private ISupervisionCore _supervisionCore;
        private IGlobalInstrument _globalInstrument;
        public ReExecuteManufacturingOrder(INomenclatureConfigurator nomenclatureConfigurator,
            IManufacturingOrderDatasManager manufacturingOrderDatasManager, ISupervisionCore supervisionCore, IGlobalInstrument globalInstrument)
        {
            _nomenclatureConfigurator = nomenclatureConfigurator;
            _manufacturingOrderDatasManager = manufacturingOrderDatasManager;
            _supervisionCore = supervisionCore;
            _globalInstrument = globalInstrument;
        }
        public void ExecuteBehaviour(IManagedException exception, IErrorData errorData)
        {
            if (_globalInstrument.InstrumentState == InstrumentState.Stopping)
                return;
            var mo = errorData.Context.ManufacturingOrder;
            if (mo == null)
                return;
            // The new order is built from the nomenclature, not copied from the old order. The
            // data entries are then moved over separately below.
            var newMo = _nomenclatureConfigurator.GetManufacturingOrder(mo.Nomenclature);
            // Reschedule is called on the new order before any data is attached to it or it is
            // submitted.
            newMo.Reschedule();
            // Every data entry is attached before the order reaches the supervision core, so the
            // new order already carries the original's data when it is added.
            foreach (var manufacturingOrderData in _manufacturingOrderDatasManager.GetManufacturingOrderDatas(mo))
            {
                _manufacturingOrderDatasManager.AddManufacturingOrderDatas(newMo, manufacturingOrderData);
            }
            // The core takes a list, so the single order is wrapped in a one-element list.
            _supervisionCore.AddManufacturingOrders(new List<IManufacturingOrder>() { newMo });
        }
    }
}
