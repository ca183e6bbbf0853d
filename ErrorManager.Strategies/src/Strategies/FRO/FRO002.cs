/*
 * Sets the lid feature in fault, then re-executes the nomenclature; used for the thermocycling
 * overflow and underflow codes.
 */
using ErrorManager.Strategies.Behaviours;

namespace ErrorManager.Strategies.Strategies.FRO
{
    internal class FRO002 : ErrorStrategyBase
    {
        #region Overrides of ErrorStrategyBase

        protected override void AddOrderedBehaviour()
        {
            Add<SetLidFeatureInFault>();
            Add<ReExecuteNomenclature>();
        }

        #endregion
    }
}
