/*
 * Internal temperature warning feature that cannot be acknowledged;
 * OnInternalTemperatureStatusChanged sets its status directly.
 */
using CommonDataEnumTypes;
using CommonException;
using CommonException.Data;

namespace FeaturesManagement.InstrumentFeatures
{
    /// <summary>
    ///  Warning management- instrument start to heat up
    /// </summary>
    public class FeatureInternalTemperatureWarning : FeatureBase
    {
        public FeatureInternalTemperatureWarning() : base(Features.InternalTemperatureWarning)
        {
            _acknowledgeable = false;
            // The Warning level lets UpdateImfAreaState report FeatureInWarning when this is the
            // only fault.
            _level = FeatureLevel.Warning;
        }

        protected override void AcknowledgeTask()
        {
        }

    }
}
