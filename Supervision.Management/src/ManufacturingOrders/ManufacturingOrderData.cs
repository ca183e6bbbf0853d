/*
 * Holds one named string value tied to a manufacturing order by its id; ToString renders it as,
 * for example, "MO_Id: 12, JobId = A7".
 */
using CommonDataEnumTypes;
using CommonData.Interfaces;

namespace Supervision.Management.ManufacturingOrders
{
    public class ManufacturingOrderData : IOrderData
    {
        #region Properties

        public OrderDataName Name { get; set; }

        public string Value { get; set; }

        public long ManufacturingOrderId { get; set; }

        #endregion

        public override string ToString()
        {
            return $"MO_Id: {ManufacturingOrderId}, {Name} = {Value}";
        }
    }
}
