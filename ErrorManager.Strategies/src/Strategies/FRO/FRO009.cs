/*
 * Adds no behaviours, so GetOrderedBehaviours returns an empty list.
 */
namespace ErrorManager.Strategies.Strategies.FRO
{
    internal class FRO009 : ErrorStrategyBase
    {
        #region Overrides of ErrorStrategyBase

        protected override void AddOrderedBehaviour()
        {
        }

        #endregion
    }
}
