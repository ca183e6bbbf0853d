/*
 * Cancels all jobs before setting the instrument feature in fault, so cancellation comes first in
 * the returned list.
 */
using ErrorManager.Strategies.Behaviours;

namespace ErrorManager.Strategies.Strategies.FIN
{
    internal class FIN013 : ErrorStrategyBase
    {
        #region Overrides of ErrorStrategyBase

        protected override void AddOrderedBehaviour()
        {
            Add<CancelAllJobs>();
            Add<SetInstrumentFeatureInFault>();
        }

        #endregion
    }
}
