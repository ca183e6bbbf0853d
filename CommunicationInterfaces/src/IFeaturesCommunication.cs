namespace CommunicationInterfaces
{
    using CommunicationPocos;
    using CommonDataEnumTypes;
    using GalvoTro.Communication.Grpc.Shared;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Feature status contract. It declares the same feature members as IBusinessCommunication, so
    /// a change to one signature should be made in both interfaces.
    /// </summary>
    public interface IFeaturesCommunication : ICommunicationModule
    {
        /// <summary>
        /// Get the status on all features
        /// </summary>
        public List<FeaturePoco> GetAllFeatures();

        /// <summary>
        /// Get the features having a specific status
        /// </summary>
        public List<FeaturePoco> GetFeatures(FeatureStatus status);

        /// <summary>
        /// Get the status on a specific feature
        /// </summary>
        public FeaturePoco GetFeature(Features featureEnum);

        /// <summary>
        /// Acknowledges the fault on one feature; the resulting change, if any, arrives through
        /// FeatureStatusChanged.
        /// </summary>
        public void AcknowledgeFeatureInFault(Features feature);

        #region Events
        /// <summary>
        /// notify that a feature status has changed
        /// </summary>
        public event Action<FeaturePoco> FeatureStatusChanged;
        #endregion
    }
}
