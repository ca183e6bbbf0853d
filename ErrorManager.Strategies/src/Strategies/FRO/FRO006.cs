/*
 * Inherits FRO004 unchanged, for the missing thermocycler ack while chips load.
 */
namespace ErrorManager.Strategies.Strategies.FRO
{
    internal class FRO006 : FRO004
    {
        #region Overrides of FRO004

        protected override void AddOrderedBehaviour()
        {
            base.AddOrderedBehaviour();
        }

        #endregion
    }
}
