/*
 * Same as FTH002: FTH001's two behaviours, unchanged and in the same order.
 */
namespace ErrorManager.Strategies.Strategies.FTH
{
    internal class FTH003 : FTH001
    {
        #region Overrides of FTH001

        protected override void AddOrderedBehaviour()
        {
            base.AddOrderedBehaviour();
        }

        #endregion
    }
}
