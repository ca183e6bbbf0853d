/*
 * Adapts the feature manager's feature list for the REST layer and lets clients acknowledge
 * faulted features. GetFeatures copies each manager entry into a FeatureInformation, formats any
 * fault reason, and reports Good for any feature in the local acknowledged list.
 * AcknowledgeFeature adds to that list and forwards the acknowledgement to the manager.
 * FeatureStatusChanged, hooked up by Connect, removes a feature from the list when the manager
 * reports a new status for it, so the masking lasts only until the next change. One lock
 * serializes access to the list across these three paths.
 */
namespace Controller.Common
{
    using Controller.SharedObjects;
    using CommonDataEnumTypes;
    using CommunicationPocos;
    using CommunicationRestApi;
    using System.Collections.Generic;

    public interface IPollingFeatures
    {
        public List<FeatureInformation> GetFeatures();
        void AcknowledgeFeature(Features featureId);
    }

    public class PollingFeatures : IPollingFeatures
    {
        /// <summary>
        /// Features acknowledged since their last status change; it holds no duplicates because
        /// AcknowledgeFeature checks Contains before adding.
        /// </summary>
        private List<Features> _acknowledgeFeatures = new List<Features>();
        private readonly object _lock = new object();

        public void Connect()
        {
            // Without this subscription nothing ever clears acknowledged entries, so an
            // acknowledged feature would keep reporting Good.
            MainServiceLibraries.FeaturesManager.FeatureStatusChanged += FeatureStatusChanged;
        }

        public List<FeatureInformation> GetFeatures()
        {
            var features0 = MainServiceLibraries.FeaturesManager.GetFeatures();
            List<FeatureInformation> features = new List<FeatureInformation>();

            features0.ForEach(feature =>
            {
                ReasonFeatureInFault reasonInFault = null;
                if (feature.ReasonInFault != null)
                {
                    reasonInFault = new ReasonFeatureInFault();
                    // The error code is printed as eight upper-case hex digits, so a code of 255
                    // becomes "0x000000FF".
                    reasonInFault.CodeError = "0x" + (feature.ReasonInFault as CommonException.ManagedException).ErrorCode.ToString("X8");
                    reasonInFault.MessageError = (feature.ReasonInFault as CommonException.ManagedException).Message;
                }

                var status = feature.Status;                
                lock (_lock)
                {
                    if (_acknowledgeFeatures.Contains(feature.Feature))
                        status = FeatureStatus.Good;
                }
                var item = new FeatureInformation()
                {
                    Feature = feature.Feature,
                    Status = status,                    
                    Acknowledgeable = feature.Acknowledgeable,
                    ReasonInFault = reasonInFault,
                    Level = feature.Level
                };
                features.Add(item);
            });

            return features;
        }

        public void AcknowledgeFeature(Features feature)
        {
            lock(_lock)
            {
                if (!_acknowledgeFeatures.Contains(feature))
                    _acknowledgeFeatures.Add(feature);
            }
            MainServiceLibraries.FeaturesManager.AcknowledgeFeatureInFault(feature);
        }

        private void FeatureStatusChanged(FeaturePoco featurePoco)
        {
            lock (_lock)
            {
                if (_acknowledgeFeatures.Contains(featurePoco.Feature))
                    _acknowledgeFeatures.Remove(featurePoco.Feature);
            }
        }
    }
}
