/*
 * Reports feature statuses from the features manager, with a local acknowledgement overlay. A
 * feature passed to AcknowledgeFeature is reported as Available until the manager raises
 * FeatureStatusChanged for it, which removes it from the overlay. Connect subscribes to that
 * event, so it must be called for acknowledgements to be cleared. The acknowledged list is shared
 * between request threads and the event handler, and every access to it holds _lock.
 */
using CommonDataEnumTypes;

using CommunicationPocos;

using Controller.SharedObjects;

using FeaturesManagement;
using CommunicationRestApi;

using System.Collections.Generic;

namespace Controller.Common
{
    public interface IPollingFeatures
    {
        void Connect();

        List<FeatureInformation> GetFeatures();

        void AcknowledgeFeature(Features feature);
    }

    public class PollingFeatures : IPollingFeatures
    {
        List<Features> _acknowledgeFeatures = new List<Features>();
        readonly object _lock = new object();

        public void Connect()
        {
            MainServiceLibraries.FeaturesManager.FeatureStatusChanged += FeatureStatusChanged;
        }

        public List<FeatureInformation> GetFeatures()
        {
            var featuresCore = MainServiceLibraries.FeaturesManager.GetFeatures();

            var features = new List<FeatureInformation>();

            featuresCore.ForEach(feature =>
            {
                ReasonFeatureInFault reason = null;

                if (feature.ReasonInFault != null)
                {
                    // The error code is written as "0x" plus eight uppercase hex digits, e.g. 255
                    // becomes "0x000000FF"; the reason is read as a ManagedException.
                    reason = new ReasonFeatureInFault
                    {
                        CodeError = "0x" + (feature.ReasonInFault as CommonException.ManagedException).ErrorCode.ToString("X8"),
                        MessageError = (feature.ReasonInFault as CommonException.ManagedException).Message
                    };
                }

                var status = feature.Status;

                // The lock is taken per feature, only around the read of the shared list.
                lock (_lock)
                {
                    if (_acknowledgeFeatures.Contains(feature.Feature))
                    {
                        // An acknowledged feature is shown as Available; the level, reason and
                        // acknowledgeable flag still come from the manager.
                        status = FeatureStatus.Available;
                    }
                }

                var item = new FeatureInformation { Feature = feature.Feature, Status = status, Acknowledgeable = feature.Acknowledgeable, ReasonInFault = reason, Level = feature.Level };

                features.Add(item);
            });

            return features;
        }

        public void AcknowledgeFeature(Features feature)
        {
            lock (_lock)
            {
                // Duplicates are ignored, so one status change is enough to clear a feature that
                // was acknowledged more than once.
                if (!_acknowledgeFeatures.Contains(feature))
                {
                    _acknowledgeFeatures.Add(feature);
                }
            }

            // The local mark is added before this call, so if the manager throws, the feature is
            // still reported as Available.
            MainServiceLibraries.FeaturesManager.AcknowledgeFeatureInFault(feature);
        }

        /// <summary>
        /// Event handler attached by Connect; any status change of a feature drops its
        /// acknowledgement.
        /// </summary>
        private void FeatureStatusChanged(FeaturePoco featurePoco)
        {

            lock (_lock)
            {
                // When a feature change the acknowledge status shall be reset
                if (_acknowledgeFeatures.Contains(featurePoco.Feature))
                {
                    _acknowledgeFeatures.Remove(featurePoco.Feature);
                }
            }
        }
    }
}
