/*
 * Loading module output feature created acknowledgeable; acknowledging it simply marks it
 * available again, without any hardware call.
 */
using CommonDataEnumTypes;
namespace FeaturesManagement.InstrumentFeatures
{
    public class FeatureLoadingModuleOutput : FeatureBase
    {
        public FeatureLoadingModuleOutput() : base(Features.LoadingModuleOutput)
        {
            _acknowledgeable = true;
        }

        protected override void AcknowledgeTask()
        {
            SetAvailable();
        }
    }
}
