using CommonDataEnumTypes;

namespace FeaturesManagement.InstrumentFeatures
{
    /// <summary>
    /// The internal temperature is excessive.
    /// This feature cannot be acknowledged.
    /// </summary>
    public class FeatureInternalTemperatureExcessive : FeatureBase
    {
        public FeatureInternalTemperatureExcessive() : base(Features.InternalTemperatureExcessive)
        {
            // AcknowledgeTask is empty; the feature is cleared only by a temperature status event.
            _acknowledgeable = false;
        }

        protected override void AcknowledgeTask()
        {
        }
    }
}
