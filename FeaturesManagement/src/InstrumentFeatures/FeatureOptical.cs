/*
 * Mirrors the optical module as a feature: module fault notifications put it in fault, and any
 * property change seen while the module is Initialized makes it available. Acknowledging
 * reinitializes the module.
 */
using CommonDataEnumTypes;
using CommonException;
using System.ComponentModel;
using Robotic.Optical;
namespace FeaturesManagement.InstrumentFeatures
{
    public class FeatureOptical : FeatureBase
    {
        private readonly IOpticalModule _optical;

        public FeatureOptical(IOpticalModule optical) : base(Features.Optical)
        {
            _optical = optical;

            _optical.NotifyFeaturesInFault += Optical_NotifyFeaturesInFault;
            _optical.PropertyChanged += Optical_PropertyChanged;
        }

        private void Optical_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (_optical.Status == ModuleStatus.Initialized)
            {
                SetAvailable();
            }
        }

        private void Optical_NotifyFeaturesInFault(IManagedException reason)
        {
            SetInFault(reason);
        }

        protected override void AcknowledgeTask()
        {
            _optical.Initialize();
        }
    }
}
