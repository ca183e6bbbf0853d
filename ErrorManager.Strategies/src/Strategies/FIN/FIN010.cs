/*
 * Only sets the instrument feature in fault. It is mapped plainly, without continuation, for the
 * loading air pressure fault.
 */
using ErrorManager.Strategies.Behaviours;

namespace ErrorManager.Strategies.Strategies.FIN
{
    internal class FIN010 : ErrorStrategyBase
    {
        #region Overrides of ErrorStrategyBase

        protected override void AddOrderedBehaviour()
        {
            Add<SetInstrumentFeatureInFault>();
        }

        #endregion
    }
}
