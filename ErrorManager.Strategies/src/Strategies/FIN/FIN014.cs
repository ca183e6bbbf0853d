/*
 * A single behaviour that sets the loading module output in fault, mapped with continuation in the
 * NCT cancellation context.
 */
using ErrorManager.Strategies.Behaviours;

namespace ErrorManager.Strategies.Strategies.FIN
{
    internal class FIN014 : ErrorStrategyBase
    {
        #region Overrides of ErrorStrategyBase

        protected override void AddOrderedBehaviour()
        {
            Add<SetLoadingModuleOutputInFault>();
        }

        #endregion
    }
}
