/*
 * Moves a manufacturing order to in progress, wait-child, done or failed, with one method per
 * target status.
 */
using CommonData.Interfaces;

namespace Supervision.Management.Managers
{
    public interface IManufacturingOrderStatusManager
    {
        void ToInProgress(IManufacturingOrder manufacturingOrder);
        void ToWaitChild(IManufacturingOrder manufacturingOrder);
        void ToDone(IManufacturingOrder manufacturingOrder);
        void ToFailed(IManufacturingOrder manufacturingOrder);
    }
}
