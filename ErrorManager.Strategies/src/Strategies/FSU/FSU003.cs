/*
 * Cancels chips by chip id alone; mapped for the timeout in three contexts.
 */
using ErrorManager.Strategies.Behaviours;

namespace ErrorManager.Strategies.Strategies.FSU
{
    internal class FSU003 : ErrorStrategyBase
    {
        #region Overrides of ErrorStrategyBase

        protected override void AddOrderedBehaviour()
        {
            Add<CancelChipsFromChipId>();
        }

        #endregion
    }
}
