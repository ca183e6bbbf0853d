/*
 * Adds nothing to FLD001, so its behaviour list is identical.
 */
namespace ErrorManager.Strategies.Strategies.FLD
{
    internal class FLD003 : FLD001
    {
        protected override void AddOrderedBehaviour()
        {
            base.AddOrderedBehaviour();
        }
    }
}
