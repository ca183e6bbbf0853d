/*
 * For the simultaneous-insertion code, sets the two-NCT-inserted loading fault first, then ejects
 * the NCT behind.
 */
using ErrorManager.Strategies.Behaviours;

namespace ErrorManager.Strategies.Strategies.FLM
{
    internal class FLM007 : ErrorStrategyBase
    {
        #region Overrides of ErrorStrategyBase

        protected override void AddOrderedBehaviour()
        {
            Add<SetLoadingTwoNctInsertedInFault>();
            Add<EjectNctBehind>();
        }

        #endregion
    }
}
