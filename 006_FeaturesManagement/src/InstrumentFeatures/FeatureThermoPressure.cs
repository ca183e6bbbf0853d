using CommonDataEnumTypes;
namespace FeaturesManagement.InstrumentFeatures
{
    /// <summary>
    /// Thermocycler pressure fault; acknowledging only marks it available.
    /// </summary>
    public class FeatureThermoPressure : FeatureBase
    {
        public FeatureThermoPressure(ThermoID thermo) : 
            base((thermo == ThermoID.Left) ? Features.Fea_ThermoThermoPressureThermo1 : Features.Fea_ThermoThermoPressureThermo2)
        {
        }

        protected override void AcknowledgeTask()
        {
            SetAvailable();
        }
    }
}
