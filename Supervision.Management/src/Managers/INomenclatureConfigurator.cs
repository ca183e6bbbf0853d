/*
 * Lists the nomenclatures for a request action name, gets a manufacturing order from a
 * nomenclature, and updates a manufacturing order.
 */
using CommonData.Interfaces;
using CommonDataEnumTypes;

namespace Supervision.Management.Managers
{
    public interface INomenclatureConfigurator
    {
        IEnumerable<INomenclature> GetNomenclatures(RequestActionName requestActionName);
        IManufacturingOrder GetManufacturingOrder(INomenclature nomenclature);
        void UpdateManufacturingOrder(IManufacturingOrder manufacturingOrder);
    
    }

}
