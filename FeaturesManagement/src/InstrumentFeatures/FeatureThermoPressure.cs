/*
 * Pressure feature for TC1, or TC2 for any other id; acknowledging only marks it available, with
 * no hardware call.
 */
using CommonDataEnumTypes;
namespace FeaturesManagement.InstrumentFeatures
{
    public class FeatureThermoPressure : FeatureBase
    {
        public FeatureThermoPressure(ThermoID thermo) : 
            base((thermo == ThermoID.TC1) ? Features.PressureTC1 : Features.PressureTC2)
        {
        }

        protected override void AcknowledgeTask()
        {
            SetAvailable();
        }
    }
}
