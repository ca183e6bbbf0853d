/*
 * Immutable manufacturing order record whose two constructors fill different subsets of its
 * properties.
 */
using System;
using CommonDataEnumTypes;

namespace DalFacade.Library.Interfaces.SupervisionPoco
{
    public class ManufacturingOrderDal : IManufacturingOrderDal
    {
        /// <summary>
        /// Used for a new order: Id stays 0, and StartDate, EndDate and ParentId stay null.
        /// </summary>
        public ManufacturingOrderDal(
            DateTime creationDate,
            int nomenclatureId, 
            ManufacturingOrderStatus status
        )
        {
            CreationDate = creationDate;
            NomenclatureId = nomenclatureId;
            Status = status;
        }
        
        /// <summary>
        /// Used for an existing order identified by Id: CreationDate stays default(DateTime) and
        /// NomenclatureId stays 0, so those two carry no data.
        /// </summary>
        public ManufacturingOrderDal(long id,
            DateTime? startDate,
            DateTime? endDate,
            ManufacturingOrderStatus status,
            long? parentId
        )
        {
            Id = id;
            StartDate = startDate;
            EndDate = endDate;
            Status = status;
            ParentId = parentId;
        }
        
        public long Id { get; }
        public DateTime CreationDate { get; }
        public DateTime? StartDate { get; }
        public DateTime? EndDate { get; }
        public int NomenclatureId { get; }
        public ManufacturingOrderStatus Status { get; }
        public long? ParentId { get; }
    }
}
