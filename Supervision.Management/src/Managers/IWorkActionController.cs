/*
 * Picks the next manufacturing order to execute from a set and books or unbooks robotic resources
 * for an order. It has a separate unbook used for inheritance cases and decides whether an order's
 * children should be failed.
 */
using CommonData.Interfaces;

namespace Supervision.Management.Managers
{
    public interface IWorkActionController
    {
        IManufacturingOrder GetNextManufacturingOrderToExecute(IEnumerable<IManufacturingOrder> manufacturingOrders);
        void BookedRobotic(IManufacturingOrder manufacturingOrder);
        void UnbookedRobotic(IManufacturingOrder manufacturingOrder);
        void UnbookedRoboticIfInheritance(IManufacturingOrder manufacturingOrder);
        bool ShouldFailedChildren(IManufacturingOrder manufacturingOrder);
    



    }
}
