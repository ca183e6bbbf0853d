/*
 * Sets the instrument feature in fault, then runs StopAllRobotic; the FIN registration maps it
 * with continuation.
 */
using ErrorManager.Strategies.Behaviours;

namespace ErrorManager.Strategies.Strategies.FIN
{
    internal class FIN011 : ErrorStrategyBase
    {
        #region Overrides of ErrorStrategyBase

        protected override void AddOrderedBehaviour()
        {
            Add<SetInstrumentFeatureInFault>();
            Add<StopAllRobotic>();
        }

        #endregion
    }
}
