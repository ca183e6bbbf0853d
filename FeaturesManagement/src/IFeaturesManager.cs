/*
 * Contract for the owner of all features: lookup by id or by status, setting and acknowledging
 * faults per feature, readiness checks for thermocyclers, optical and loading modules and internal
 * temperature, a Start call, and two change events.
 */
using CommonDataEnumTypes;
using CommonException;
using CommunicationPocos;
using System;
using System.Collections.Generic;

namespace FeaturesManagement
{
    public interface IFeaturesManager
    {
        IFeature GetFeature(Features feature);
        List<IFeature> GetFeatures();
        List<IFeature> GetFeatures(FeatureStatus status);
        void SetFeatureInFault(IManagedException ex, Features feature);
        void AcknowledgeFeatureInFault(Features feature);
        bool IsThermocyclerReady(ThermoID TC);
        bool IsOpticalReadyForScanning();
        bool IsOpticalWarmupReadyForScanning();
        bool IsLoadingModuleInFault();
        bool IsInternalTemperatureExcessive();
        bool FeatureIsAvailable(Features feature);
        void Start();
        event Action? NotifyFeatureAvailable;
        event Action<FeaturePoco>? FeatureStatusChanged;
    }
}
