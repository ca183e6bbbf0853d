/*
 * Starts a manufacturing order and updates its status from an ending state that may be null.
 */
using CommonData.Interfaces;
using CommonDataEnumTypes;

namespace Supervision.Management.Managers
{
    public interface IManufacturingOrderTreeManager
    {
        void Start(IManufacturingOrder manufacturingOrder);
        void UpdateStatus(IManufacturingOrder manufacturingOrder, ManufacturingOrderEndingState? state);

  
    }
}
