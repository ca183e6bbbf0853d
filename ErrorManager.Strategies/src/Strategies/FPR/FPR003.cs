/*
 * Runs FPR002's three behaviours, then appends SetReleaseFlagToKO, so the release flag is set last
 * of the four.
 */
using ErrorManager.Strategies.Behaviours;

namespace ErrorManager.Strategies.Strategies.FPR
{
    internal class FPR003 : FPR002
    {
        #region Overrides of FPR002

        protected override void AddOrderedBehaviour()
        {
            base.AddOrderedBehaviour();
            Add<SetReleaseFlagToKO>();
        }

        #endregion
    }
}
