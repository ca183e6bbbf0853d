/*
 * Contract for one instrument feature: its identity, status, level and fault reason, calls moving
 * it between fault and available, and a status-change event carrying code, text, flag and level.
 */
using System;
using CommonDataEnumTypes;
using CommonException;
using CommonException.Data;

namespace FeaturesManagement
{
    public interface IFeature
    {
        Features Feature { get; }
        FeatureStatus Status { get; }
        FeatureLevel Level { get; }

        bool Acknowledgeable { get; }

        IManagedException ReasonInFault { get; }

        void Acknowledge();
        void SetInFault(IManagedException ex);
        void SetAvailable();
        public event Action<Features, FeatureStatus, ErrorCodes, string?, bool, FeatureLevel>? FeatureChangeStatus;
    }
}
