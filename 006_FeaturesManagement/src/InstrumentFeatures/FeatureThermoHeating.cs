using CommonDataEnumTypes;
namespace FeaturesManagement.InstrumentFeatures
{
    /// <summary>
    /// Heating fault per thermocycler; acknowledging only marks it available.
    /// </summary>
    public class FeatureThermoHeating : FeatureBase
    {
        public FeatureThermoHeating(ThermoID thermo) : 
            base((thermo == ThermoID.Left) ? Features.Fea_ThermoHeatingThermo1 : Features.Fea_ThermoHeatingThermo2)
        {
        }

        protected override void AcknowledgeTask()
        {
            SetAvailable();
        }
    }
}
