using CommonDataEnumTypes;
using CommonException;

namespace FeaturesManagement.InstrumentFeatures
{
    public class FeatureIMF : FeatureBase
    {
        public FeatureIMF() : base(Features.IMF)
        {
            // Not acknowledgeable, so Acknowledge returns before AcknowledgeTask ever runs.
            _acknowledgeable = false;
        }

        protected override void AcknowledgeTask()
        {
            SetAvailable();
        }

        /// <summary>
        /// Manage special case for IMF fault
        /// </summary>
        /// <param name="exception"></param>
        public override void SetInFault(IManagedException exception)
        {
            // Already in fault: the first reason is kept.
            if (_status == FeatureStatus.InFault)
                return;

            base.SetInFault(exception);
        }
    }
}
