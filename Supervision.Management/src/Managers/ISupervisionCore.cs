/*
 * Accepts manufacturing orders asynchronously, stops everything or only robotics, and counts
 * orders with an optional status filter. It raises events on stop-all and when no waiting order
 * remains.
 */
using CommonData.Interfaces;

namespace Supervision.Management.Managers
{
    public interface ISupervisionCore
    {
        Task AddManufacturingOrders(IEnumerable<IManufacturingOrder> manufacturingOrders);
        void StopAll();
        void StopAllRobotic();
        int NbManufacturingOrder(CommonDataEnumTypes.ManufacturingOrderStatus? status = null); 
        event Action NotifyStopAll;
        event Action NoWaitingManufacturingOrderToExecute;
        bool IsManufacturingOrderNotFinished();

    }
}
