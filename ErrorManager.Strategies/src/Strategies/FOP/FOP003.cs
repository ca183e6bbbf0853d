/*
 * Inherits FOP001's sequence unchanged, giving the solenoid valve code its own strategy type.
 */
namespace ErrorManager.Strategies.Strategies.FOP
{
    internal class FOP003 : FOP001
    {
        #region Overrides of FOP001

        protected override void AddOrderedBehaviour()
        {
            base.AddOrderedBehaviour();
        }

        #endregion
    }
}
