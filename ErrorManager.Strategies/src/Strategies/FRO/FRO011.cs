/*
 * Inherits FRO008 unchanged, so it too only re-executes the manufacturing order.
 */
namespace ErrorManager.Strategies.Strategies.FRO
{
    internal class FRO011 : FRO008
    {
        #region Overrides of FRO008

        protected override void AddOrderedBehaviour()
        {
            base.AddOrderedBehaviour();
        }

        #endregion
    }
}
