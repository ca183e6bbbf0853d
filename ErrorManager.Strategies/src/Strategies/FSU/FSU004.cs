/*
 * Cancels chips by NCT id without FSU002's thermocycling cancellation, for timeouts during NCT
 * cancellation.
 */
using ErrorManager.Strategies.Behaviours;

namespace ErrorManager.Strategies.Strategies.FSU
{
    internal class FSU004 : ErrorStrategyBase
    {
        #region Overrides of ErrorStrategyBase

        protected override void AddOrderedBehaviour()
        {
            Add<CancelChipsFromNctId>();
        }

        #endregion
    }
}
