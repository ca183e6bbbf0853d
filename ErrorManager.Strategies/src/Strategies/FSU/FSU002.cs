/*
 * Cancels the chips belonging to the NCT found by id, then cancels the thermocycling program, for
 * timeouts.
 */
using ErrorManager.Strategies.Behaviours;

namespace ErrorManager.Strategies.Strategies.FSU
{
    internal class FSU002 : ErrorStrategyBase
    {
        #region Overrides of ErrorStrategyBase

        protected override void AddOrderedBehaviour()
        {
            Add<CancelChipsFromNctId>();
            Add<CancelThermocyclingProgram>();
        }

        #endregion
    }
}
