using CommonDataEnumTypes;
namespace FeaturesManagement.InstrumentFeatures
{
    /// <summary>
    /// Lid fault; not acknowledgeable, so it waits for SetAvailable from elsewhere.
    /// </summary>
    public class FeatureThermoLid : FeatureBase
    {
        public FeatureThermoLid(ThermoID thermo) :
            base((thermo == ThermoID.Left) ? Features.Fea_ThermoThermoLidThermo1 : Features.Fea_ThermoThermoLidThermo2)
        {
            _acknowledgeable = false;
        }

        protected override void AcknowledgeTask()
        {
            SetAvailable();
        }
    }
}
