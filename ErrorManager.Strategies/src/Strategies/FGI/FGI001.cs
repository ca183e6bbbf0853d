/*
 * Stops everything first, then sets the instrument feature in fault; the two behaviours are
 * returned in that order.
 */
using ErrorManager.Strategies.Behaviours;

namespace ErrorManager.Strategies.Strategies.FGI
{
    internal class FGI001 : ErrorStrategyBase
    {
        #region Overrides of ErrorStrategyBase

        protected override void AddOrderedBehaviour()
        {
            Add<StopAll>();
            Add<SetInstrumentFeatureInFault>();
        }

        #endregion
    }
}
