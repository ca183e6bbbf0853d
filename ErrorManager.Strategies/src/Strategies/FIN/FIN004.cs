/*
 * Runs StopAll alone. The FIN board registration maps it to each driver code in every context.
 */
using ErrorManager.Strategies.Behaviours;

namespace ErrorManager.Strategies.Strategies.FIN
{
    internal class FIN004 : ErrorStrategyBase
    {
        #region Overrides of ErrorStrategyBase

        protected override void AddOrderedBehaviour()
        {
            Add<StopAll>();
        }

        #endregion
    }
}
