/*
 * Heating plates feature for TC1, or TC2 for any other id; acknowledging only marks it available,
 * with no hardware call.
 */
using CommonDataEnumTypes;
namespace FeaturesManagement.InstrumentFeatures
{
    public class FeatureThermoHeating : FeatureBase
    {
        public FeatureThermoHeating(ThermoID thermo) : 
            base((thermo == ThermoID.TC1) ? Features.HeatingPlatesTC1 : Features.HeatingPlatesTC2)
        {
        }

        protected override void AcknowledgeTask()
        {
            SetAvailable();
        }
    }
}
