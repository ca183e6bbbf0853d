/*
 * Cancels the chip found by chip id, updates it to its working tray location, then ends
 * manufacturing order execution. Five FOP subclasses reuse this sequence unchanged.
 */
using ErrorManager.Strategies.Behaviours;

namespace ErrorManager.Strategies.Strategies.FOP
{
    internal class FOP001 : ErrorStrategyBase
    {
        #region Overrides of ErrorStrategyBase

        protected override void AddOrderedBehaviour()
        {
            Add<CancelChipFromChipId>();
            Add<UpdateChipToWorkingTrayLocation>();
            Add<EndExecuteManufacturingOrder>();
        }

        #endregion
    }
}
