/*
 * Inherits FTH005 unchanged, keeping its lid lock, end-order and nomenclature steps.
 */
namespace ErrorManager.Strategies.Strategies.FTH
{
    internal class FTH006 : FTH005
    {
        #region Overrides of FTH005

        protected override void AddOrderedBehaviour()
        {
            base.AddOrderedBehaviour();
        }

        #endregion
    }
}
