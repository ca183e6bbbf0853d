using CommonDataEnumTypes;
namespace FeaturesManagement.InstrumentFeatures
{
    /// <summary>
    /// Lid lock fault; acknowledgeable, and acknowledging only marks it available.
    /// </summary>
    public class FeatureThermoLidLock : FeatureBase
    {
        public FeatureThermoLidLock(ThermoID thermo) : 
            base((thermo == ThermoID.Left) ? Features.Fea_ThermoThermoLidLockThermo1 : Features.Fea_ThermoThermoLidLockThermo2)
        {
            _acknowledgeable = true;
        }

        protected override void AcknowledgeTask()
        {
            SetAvailable();
        }
    }
}
