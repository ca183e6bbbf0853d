/*
 * Sets the lid lock feature in fault, ends manufacturing order execution, then re-executes the
 * nomenclature, in that order.
 */
using ErrorManager.Strategies.Behaviours;

namespace ErrorManager.Strategies.Strategies.FTH
{
    internal class FTH005 : ErrorStrategyBase
    {
        #region Overrides of ErrorStrategyBase

        protected override void AddOrderedBehaviour()
        {
            Add<SetLidLockFeatureInFault>();
            Add<EndExecuteManufacturingOrder>();
            Add<ReExecuteNomenclature>();
        }

        #endregion
    }
}
