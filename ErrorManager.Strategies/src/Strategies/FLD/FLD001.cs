/*
 * Sets both lid features in fault, stops the NCT process found by NCT id, then ends manufacturing
 * order execution.
 */
using ErrorManager.Strategies.Behaviours;

namespace ErrorManager.Strategies.Strategies.FLD
{
    internal class FLD001 : ErrorStrategyBase
    {
        protected override void AddOrderedBehaviour()
        {
            Add<SetBothLidFeaturesInFault>();
            Add<StopNctProcessFromNctId>();
            Add<EndExecuteManufacturingOrder>();
        }
    }
}
