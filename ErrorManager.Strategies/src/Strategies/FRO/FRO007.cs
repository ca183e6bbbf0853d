/*
 * Cancels the chip by chip id, then re-executes the manufacturing order; mapped for a KO
 * thermocycler ack.
 */
using ErrorManager.Strategies.Behaviours;

namespace ErrorManager.Strategies.Strategies.FRO
{
    internal class FRO007 : ErrorStrategyBase
    {
        #region Overrides of ErrorStrategyBase

        protected override void AddOrderedBehaviour()
        {
            Add<CancelChipFromChipId>();
            Add<ReExecuteManufacturingOrder>();
        }

        #endregion
    }
}
