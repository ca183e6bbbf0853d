/*
 * Lid feature for TC1, or TC2 for any other id, created non-acknowledgeable; its acknowledgement
 * just marks it available.
 */
using CommonDataEnumTypes;
namespace FeaturesManagement.InstrumentFeatures
{
    public class FeatureThermoLid : FeatureBase
    {
        public FeatureThermoLid(ThermoID thermo) :
            base((thermo == ThermoID.TC1) ? Features.LidTC1 : Features.LidTC2)
        {
            _acknowledgeable = false;
        }

        protected override void AcknowledgeTask()
        {
            SetAvailable();
        }
    }
}
