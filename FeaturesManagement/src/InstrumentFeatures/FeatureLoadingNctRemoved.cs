/*
 * Feature for a chip plate removed from loading, created acknowledgeable. Acknowledging re-enables
 * chip plate insertion on the loading module before marking the feature available.
 */
using CommonDataEnumTypes;
using Robotic.Loading;
namespace FeaturesManagement.InstrumentFeatures
{
    public class FeatureLoadingNctRemoved : FeatureBase
    {
        private readonly ILoading _loading;

        public FeatureLoadingNctRemoved(ILoading loading) : base(Features.LoadingChipPlateRemoved)
        {
            _loading = loading;
            _acknowledgeable = true;
        }

        protected override void AcknowledgeTask()
        {
            _loading.NctInsertionAvailable = true;
            SetAvailable();
        }
    }
}
