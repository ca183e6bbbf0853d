/*
 * Working area feature created non-acknowledgeable; acknowledging just marks it available, with no
 * hardware call.
 */
using CommonDataEnumTypes;
namespace FeaturesManagement.InstrumentFeatures
{
    public class FeatureWorkingArea : FeatureBase
    {
        public FeatureWorkingArea() : base(Features.WorkingArea)
        {
            _acknowledgeable = false;
        }

        protected override void AcknowledgeTask()
        {
            SetAvailable();
        }
    }
}
