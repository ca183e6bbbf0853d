/*
 * Cancels the chips of the thermocycler found by id, sets the thermo pressure feature in fault,
 * then ends manufacturing order execution.
 */
using ErrorManager.Strategies.Behaviours;

namespace ErrorManager.Strategies.Strategies.FPR
{
    internal class FPR002 : ErrorStrategyBase
    {
        #region Overrides of ErrorStrategyBase

        protected override void AddOrderedBehaviour()
        {
            Add<CancelChipsFromThermocyclerId>();
            Add<SetThermoPressureFeatureInFault>();
            Add<EndExecuteManufacturingOrder>();
        }

        #endregion
    }
}
