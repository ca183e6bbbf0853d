using CommonDataEnumTypes;
using CommonException;
using CommonException.Data;

namespace FeaturesManagement.InstrumentFeatures
{
    public class FeatureInstrument : FeatureBase
    {
        public FeatureInstrument() : base(Features.Instrument)
        {
            // Not acknowledgeable by default; SetInFault makes it acknowledgeable only for
            // FwDeviceNotResponding.
            _acknowledgeable = false;
        }

        protected override void AcknowledgeTask()
        {
            SetAvailable();
        }

        /// <summary>
        /// This feature cannot be acknowledged
        /// </summary>
        public override void SetAvailable()
        {
            // Any acknowledgeable flag left over from a previous fault is reset when the feature
            // becomes available.
            _acknowledgeable = false;
            base.SetAvailable();
        }

        /// <summary>
        /// DeviceNotResponding scenario manager
        /// </summary>
        /// <param name="exception"></param>
        public override void SetInFault(IManagedException exception)
        {
            // Only a DeviceNotResponding fault can be acknowledged.
            if (exception.Code == ErrorCodes.FwDeviceNotResponding)
            {
                // The flag is never cleared here for other codes; it is reset only by
                // SetAvailable.
                _acknowledgeable = true;
            }

            base.SetInFault(exception);
        }
    }
}
