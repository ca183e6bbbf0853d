/*
 * Lid lock feature for TC1, or TC2 for any other thermocycler id, created acknowledgeable;
 * acknowledging just marks it available again.
 */
using CommonDataEnumTypes;
namespace FeaturesManagement.InstrumentFeatures
{
    public class FeatureThermoLidLock : FeatureBase
    {
        public FeatureThermoLidLock(ThermoID thermo) : 
            base((thermo == ThermoID.TC1) ? Features.LidLockTC1 : Features.LidLockTC2)
        {
            _acknowledgeable = true;
        }

        protected override void AcknowledgeTask()
        {
            SetAvailable();
        }
    }
}
