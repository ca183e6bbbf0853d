/*
 * Sets the heating plate feature in fault before running CancelChipsFromUnmanagedHP; FTH002 and
 * FTH003 inherit this sequence.
 */
using ErrorManager.Strategies.Behaviours;

namespace ErrorManager.Strategies.Strategies.FTH
{
    internal class FTH001 : ErrorStrategyBase
    {
        #region Overrides of ErrorStrategyBase

        protected override void AddOrderedBehaviour()
        {
            Add<SetHeatingPlateFeatureInFault>();
            Add<CancelChipsFromUnmanagedHP>();
        }

        #endregion
    }
}
