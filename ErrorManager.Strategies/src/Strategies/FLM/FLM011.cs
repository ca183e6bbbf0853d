/*
 * Unclamps and ejects the NCT in one behaviour, then sets the loading NCT removed feature in
 * fault, for gripper collisions.
 */
using ErrorManager.Strategies.Behaviours;

namespace ErrorManager.Strategies.Strategies.FLM
{
    internal class FLM011 : ErrorStrategyBase
    {
        #region Overrides of ErrorStrategyBase

        protected override void AddOrderedBehaviour()
        {
            Add<UnclampAndEjectNct>();
            Add<SetLoadingNctRemovedFeatureInFault>();
        }

        #endregion
    }
}
