/*
 * Loading module input feature created non-acknowledgeable; its acknowledgement task does no work,
 * so it returns to available only through SetAvailable.
 */
using CommonDataEnumTypes;
namespace FeaturesManagement.InstrumentFeatures
{
    public class FeatureLoadingModuleInput : FeatureBase
    {
        public FeatureLoadingModuleInput() : base(Features.LoadingModuleInput)
        {
            _acknowledgeable = false;
        }

        protected override void AcknowledgeTask()
        {
        }
    }
}
