/*
 * Mirrors the pressure module: its fault notifications set the feature in fault, and property
 * changes while the module is Initialized make it available and acknowledgeable again.
 * Acknowledging reinitializes the module and then restarts pressure monitoring. Calibration errors
 * and pump operation timeouts are marked non-acknowledgeable before the base records the fault.
 */
using CommonDataEnumTypes;
using CommonException;
using CommonException.Data;
using System.ComponentModel;
using Robotic.Pressure;
namespace FeaturesManagement.InstrumentFeatures
{
    public class FeaturePressure : FeatureBase
    {
        private readonly IPressure _pressure;

        public FeaturePressure(IPressure pressure) : base(Features.Pressure)
        {
            _pressure = pressure;

            _pressure.NotifyFeaturesInFault += Pressure_NotifyFeaturesInFault;
            _pressure.PropertyChanged += Pressure_PropertyChanged;
        }

        private void Pressure_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (_pressure.Status == ModuleStatus.Initialized)
            {
                SetAvailable();
            }
        }

        private void Pressure_NotifyFeaturesInFault(IManagedException reason)
        {
            SetInFault(reason);
        }

        protected override void AcknowledgeTask()
        {
            _pressure.Initialize();
            _pressure.StartPressureMonitoring();
        }

        public override void SetAvailable()
        {
            // Resetting here lets each new fault start acknowledgeable unless SetInFault clears
            // the flag for its code.
            _acknowledgeable = true;
            base.SetAvailable();
        }

        public override void SetInFault(IManagedException exception)
        {
           // Other codes leave the flag as it is, so a later fault arriving before SetAvailable
           // stays non-acknowledgeable after one of these.
           if (exception.Code == ErrorCodes.Pressure_CALIBRATION_CORRECTION_OUT_OF_RANGE || exception.Code == ErrorCodes.Pressure_CALIBRATION)
            {
                _acknowledgeable = false;
            }

                
            if (exception.Code == ErrorCodes.PumpOperationTimeout)
            {
                _acknowledgeable = false;
            }

            base.SetInFault(exception);
        }
    }
}
