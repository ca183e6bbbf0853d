/*
 * Inherits FRO009's empty override, so its behaviour list is empty as well.
 */
namespace ErrorManager.Strategies.Strategies.FRO
{
    internal class FRO012 : FRO009
    {
        #region Overrides of FRO009

        protected override void AddOrderedBehaviour()
        {
            base.AddOrderedBehaviour();
        }

        #endregion
    }
}
