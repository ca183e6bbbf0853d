/*
 * Reads and writes the data attached to a manufacturing order. It stores order data items and
 * gives typed accessors for job id, priority, NCT id, chip barcode or barcodes and thermocycler,
 * plus a string for traces. Priority, NCT id and thermocycler are nullable.
 */
using CommonData.Interfaces;
using CommonDataEnumTypes;

namespace Supervision.Management.Managers
{
    public interface IManufacturingOrderDatasManager
    {
        IEnumerable<IOrderData> GetManufacturingOrderDatas(IManufacturingOrder manufacturingOrder);
        void AddManufacturingOrderDatas(IManufacturingOrder manufacturingOrder, IOrderData orderData);
        string GetJobId(IManufacturingOrder manufacturingOrder);
        JobPriority? GetJobPriority(IManufacturingOrder manufacturingOrder);
        long? GetNctId(IManufacturingOrder manufacturingOrder);
        string GetChipBarCode(IManufacturingOrder manufacturingOrder);
        ThermoID? GetThermocyclerId(IManufacturingOrder manufacturingOrder);
        IEnumerable<string> GetChipIds(IManufacturingOrder manufacturingOrder);
        string GetDatasStringForTrace(IManufacturingOrder manufacturingOrder);
    }
}
