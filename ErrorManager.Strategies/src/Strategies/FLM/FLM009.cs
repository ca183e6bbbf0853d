/*
 * Unclamps the NCT, then sets the loading NCT removed feature in fault; FLM011 differs only by
 * also ejecting.
 */
using ErrorManager.Strategies.Behaviours;

namespace ErrorManager.Strategies.Strategies.FLM
{
    internal class FLM009 : ErrorStrategyBase
    {
        #region Overrides of ErrorStrategyBase

        protected override void AddOrderedBehaviour()
        {
            Add<UnclampNct>();
            Add<SetLoadingNctRemovedFeatureInFault>();
        }

        #endregion
    }
}
