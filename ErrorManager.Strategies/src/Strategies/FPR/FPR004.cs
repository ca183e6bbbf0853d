/*
 * Inherits FPR002 unchanged, for the pressure-target-not-reached codes in category selection.
 */
namespace ErrorManager.Strategies.Strategies.FPR
{
    internal class FPR004 : FPR002
    {
        #region Overrides of FPR002

        protected override void AddOrderedBehaviour()
        {
            base.AddOrderedBehaviour();
        }

        #endregion
    }
}
