/*
 * Holds one behaviour, which sets the thermal fuse feature in fault, and takes no other action.
 */
using ErrorManager.Strategies.Behaviours;

namespace ErrorManager.Strategies.Strategies.FTH
{
    internal class FTH004 : ErrorStrategyBase
    {
        #region Overrides of ErrorStrategyBase

        protected override void AddOrderedBehaviour()
        {
            Add<SetThermalFuseFeatureInFault>();
        }

        #endregion
    }
}
