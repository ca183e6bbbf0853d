/*
 * Only re-executes the manufacturing order; FRO011 reuses it for thermocycling codes at the
 * order's generic end.
 */
using ErrorManager.Strategies.Behaviours;

namespace ErrorManager.Strategies.Strategies.FRO
{
    internal class FRO008 : ErrorStrategyBase
    {
        #region Overrides of ErrorStrategyBase

        protected override void AddOrderedBehaviour()
        {
            Add<ReExecuteManufacturingOrder>();
        }

        #endregion
    }
}
