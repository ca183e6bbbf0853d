/*
 * A single behaviour that sets the thermo power supply feature in fault; nothing is stopped or
 * cancelled.
 */
using ErrorManager.Strategies.Behaviours;

namespace ErrorManager.Strategies.Strategies.FTH
{
    internal class FTH007 : ErrorStrategyBase
    {
        #region Overrides of ErrorStrategyBase

        protected override void AddOrderedBehaviour()
        {
            Add<SetThermoPowerSupplyFeatureInFault>();
        }

        #endregion
    }
}
